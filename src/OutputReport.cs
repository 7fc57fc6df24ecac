namespace easyUSBHidNetClass
{
    /// <summary>
    /// An output report for the device; Buffer starts zeroed, with the device's output report
    /// length.
    /// </summary>
    public abstract class OutputReport
    {
        private byte[] buffer;

        public OutputReport(HIDDevice oDev)
        {
            this.buffer = new byte[oDev.OutputReportLength];
        }

        public byte[] Buffer
        {
            get
            {
                return this.buffer;
            }
        }
    }
}
