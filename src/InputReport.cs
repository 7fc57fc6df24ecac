namespace easyUSBHidNetClass
{
    /// <summary>
    /// An input report from the device; Buffer has the device's input report length.
    /// </summary>
    public abstract class InputReport
    {
        private byte[] buffer;

        public InputReport(HIDDevice oDev)
        {
            this.buffer = new byte[oDev.InputReportLength];
        }

        public byte[] Buffer
        {
            get
            {
                return this.buffer;
            }
        }

        /// <summary>
        /// Copies the bytes read into Buffer, then runs ProcessData.
        /// </summary>
        public void SetData(byte[] arrData)
        {
            arrData.CopyTo(this.buffer, 0);
            this.ProcessData();
        }

        public abstract void ProcessData();
    }
}
