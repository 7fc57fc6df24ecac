namespace easyUSBHidNetClass.Example
{
    using System;
    using System.ComponentModel;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Hosts the component: finds the device whose vendor and product ids (hex) start the command
    /// line, sends it the rest of the command line as one report and lists every event.
    /// </summary>
    public class ExampleForm : Form
    {
        private IContainer components = new Container();
        private EasyUSBHidNetClass usb;
        private ListBox events = new ListBox();
        private int vendor_id;
        private int product_id;
        private byte[] message = new byte[64];

        public ExampleForm(string[] args)
        {
            this.vendor_id = Convert.ToInt32(args[0], 16);
            this.product_id = Convert.ToInt32(args[1], 16);
            Encoding.ASCII.GetBytes(string.Join(" ", args, 2, args.Length - 2)).CopyTo(this.message, 0);
            this.Text = "easyUSBHidNetClass example";
            this.events.Dock = DockStyle.Fill;
            this.Controls.Add(this.events);
            this.usb = new EasyUSBHidNetClass(this.components);
            this.usb.DeviceUSB_found += (s, e) =>
            {
                this.Log("device found");
                // Sent once the component has joined the device's data events to its own.
                this.BeginInvoke((Action)(() => this.usb.DeviceUsbHID.writeData(0, this.message)));
            };
            this.usb.DeviceUSB_removed += (s, e) => this.Log("device removed");
            this.usb.DeviceUSB_dataSent += (s, e) => this.Log("data sent: " + BitConverter.ToString(((DataSendEventArgs)e).Data));
            this.usb.DeviceUSB_dataReceived += (s, e) => this.Log("data received: report " + e.ReportID + ": " + BitConverter.ToString(e.Data));
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(new ExampleForm(args));
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.usb.RegisterHandle(this.Handle);
            this.usb.DeviceUSB_Config_VID_PID(this.vendor_id, this.product_id);
        }

        protected override void WndProc(ref Message m)
        {
            this.usb.USBHidMensagens(ref m);
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Data arrives on the device's reader thread, so the list is filled on the form's own.
        /// </summary>
        private void Log(string text)
        {
            Console.WriteLine(text);
            this.BeginInvoke((Action)(() => this.events.Items.Add(text)));
        }
    }
}
