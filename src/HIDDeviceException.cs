namespace easyUSBHidNetClass
{
    using System;

    /// <summary>
    /// Thrown when a device can't be opened or written to.
    /// </summary>
    public class HIDDeviceException : ApplicationException
    {
        public HIDDeviceException(string strMessage) : base(strMessage)
        {
        }
    }
}
