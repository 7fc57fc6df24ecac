/*
 * Signature for handlers notified after a write, carrying DataSendEventArgs.
 */
namespace easyUSBHidNetClass
{
    public delegate void DataSendEventHandler(object sender, DataSendEventArgs args);
}
