/*
 * Specializes HIDDevice for one vendor and product ID. Incoming reports are created as
 * SpecifiedInputReport, split into a report ID and a payload, and raised through DataRecieved.
 * writeData packs a report ID and bytes through SpecifiedOutputReport, writes the report, and then
 * raises DataSend.
 */
namespace easyUSBHidNetClass
{
    using System;

    public class DeviceUsbHID : HIDDevice
    {
        public event DataRecievedEventHandler DataRecieved;
        public event DataSendEventHandler DataSend;

        public override InputReport CreateInputReport()
        {
            return new SpecifiedInputReport(this);
        }

        /// <summary>
        /// The cast turns FindDevice's result into a DeviceUsbHID; a null result stays null, which
        /// callers treat as no matching device.
        /// </summary>
        public static DeviceUsbHID FindSpecifiedDevice(int vendor_id, int product_id)
        {
            return (DeviceUsbHID)FindDevice(vendor_id, product_id, typeof(DeviceUsbHID));
        }

        /// <summary>
        /// Does nothing when DataRecieved has no subscriber. Byte 0 becomes the report ID and every
        /// later byte shifts down by one, so a 65-byte report fills buffer[0..63] and leaves
        /// buffer[64] zero. Copy errors, such as an empty report, are swallowed and the event still
        /// fires with whatever was copied.
        /// </summary>
        protected override void HandleDataReceived(InputReport oInRep)
        {
            byte[] buffer = new byte[65];
            byte reportID = 0;

            if (this.DataRecieved != null)
            {
                SpecifiedInputReport report = (SpecifiedInputReport)oInRep;
                try
                {
                    byte[] mIn = report.Data;

                    reportID = mIn[0];
                    int index = 1;
                    for (int i = 0; i < mIn.Length - 1; i++)
                    {
                        buffer[i] = mIn[index];
                        if (index < 64)
                        {
                            index++;
                        }
                    }
                }
                catch (Exception)
                {
                }
                this.DataRecieved(this, new DataRecievedEventArgs(buffer, reportID));
            }
        }

        public void writeData(byte reportID, byte[] data)
        {
            SpecifiedOutputReport reportOut = new SpecifiedOutputReport(this);

            if (!reportOut.EnviarMatrizDados(reportID, data))
            {
                return;
            }

            // Write failures are not passed to the caller, and DataSend is raised only after Write
            // returns; data too long for the report is neither sent nor raised.
            try
            {
                this.Write(reportOut);

                if (this.DataSend != null)
                {
                    this.DataSend(this, new DataSendEventArgs(data));
                }
            }
            catch (HIDDeviceException)
            {
            }
            catch (Exception oE)
            {
                Console.WriteLine(oE.ToString());
            }
        }

        protected override void Dispose(bool bDisposing)
        {
            base.Dispose(bDisposing);
        }
    }
}
