/*
 * Keeps the bytes of one received report: ProcessData takes base.Buffer, and Data returns it, or a
 * zero-filled 65-byte array before then.
 */
namespace easyUSBHidNetClass
{
    using System;

    public class SpecifiedInputReport : InputReport
    {
        private byte[] arrData = new byte[65];

        public SpecifiedInputReport(HIDDevice oDev) : base(oDev)
        {
        }

        public override void ProcessData()
        {
            this.arrData = base.Buffer;
        }

        public byte[] Data
        {
            get
            {
                return this.arrData;
            }
        }
    }
}
