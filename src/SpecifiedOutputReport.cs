namespace easyUSBHidNetClass
{
    using System;

    public class SpecifiedOutputReport : OutputReport
    {
        public SpecifiedOutputReport(HIDDevice oDev) : base(oDev)
        {
        }

        /// <summary>
        /// Byte 0 gets the report ID and data follows, zero-padded; data longer than Buffer is
        /// refused with false before anything is copied.
        /// </summary>
        public bool EnviarMatrizDados(byte reportID, byte[] data)
        {
            byte[] buffer = base.Buffer;
            if (buffer.Length < data.Length)
            {
                return false;
            }
            buffer[0] = reportID;
            for (int i = 1; i < buffer.Length && i <= data.Length; i++)
            {
                buffer[i] = data[i - 1];
            }
            return true;
        }
    }
}
