/*
 * Signature for handlers of received-report events carrying DataRecievedEventArgs.
 */
namespace easyUSBHidNetClass
{
    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
}
