namespace easyUSBHidNetClass
{
    using System;

    public class SpecifiedOutputReport : OutputReport
    {
        public SpecifiedOutputReport(HIDDevice oDev) : base(oDev)
        {
        }

        /// <summary>
        /// Byte 0 gets the report ID; data must hold at least Buffer.Length - 1 bytes or the copy
        /// throws.
        /// </summary>
        public bool EnviarMatrizDados(byte Ep0, byte[] data)
        {
            byte[] buffer = base.Buffer;
            buffer[0] = Ep0;
            for (int i = 1; i < buffer.Length; i++)
            {
                buffer[i] = data[i - 1];
            }
            if (buffer.Length < data.Length)
            {
                return false;
            }
            return true;
        }
    }
}
