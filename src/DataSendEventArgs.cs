/*
 * Event data carrying the bytes a caller asked to write to the device.
 */
namespace easyUSBHidNetClass
{
    using System;

    public class DataSendEventArgs : EventArgs
    {
        public DataSendEventArgs(byte[] data)
        {
            this.Data = data;
        }

        public byte[] Data { get; set; }
    }
}
