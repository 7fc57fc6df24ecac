/*
 * Event data for a received HID report: the payload bytes and the report ID that came before them.
 */
namespace easyUSBHidNetClass
{
    using System;

    public class DataRecievedEventArgs : EventArgs
    {
        public DataRecievedEventArgs(byte[] data, byte reportID)
        {
            this.Data = data;
            this.ReportID = reportID;
        }

        public byte[] Data { get; set; }

        public byte ReportID { get; set; }
    }
}
