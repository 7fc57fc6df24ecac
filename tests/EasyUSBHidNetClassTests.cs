namespace easyUSBHidNetClass.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// The component's jobs as a form uses it, with stand-in devices in a folder of each test's own.
    /// </summary>
    public class EasyUSBHidNetClassTests : IDisposable
    {
        private const string Device = "vid_04d8&pid_003f";
        private readonly string devices = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly EasyUSBHidNetClass usb = new EasyUSBHidNetClass();
        private int found;
        private int removed;

        public EasyUSBHidNetClassTests()
        {
            Directory.CreateDirectory(this.devices);
            Environment.SetEnvironmentVariable("HID_STUB_DEVICES", this.devices);
            this.usb.DeviceUSB_found += (s, e) => this.found++;
            this.usb.DeviceUSB_removed += (s, e) => this.removed++;
        }

        /// <summary>
        /// Deleting the folder unplugs its devices, which ends their readers.
        /// </summary>
        public void Dispose()
        {
            this.usb.Dispose();
            Directory.Delete(this.devices, true);
        }

        [Fact]
        public void FindsOnlyADeviceOfTheConfiguredPair()
        {
            this.Plug(true);
            this.usb.DeviceUSB_Config_VID_PID(0x04d8, 0x0040);
            Assert.Null(this.usb.DeviceUsbHID);
            Assert.Equal(0, this.found + this.removed);

            this.usb.DeviceUSB_Config_VID_PID(0x04d8, 0x003f);
            Assert.NotNull(this.usb.DeviceUsbHID);
            Assert.Equal(1, this.found);
        }

        [Fact]
        public void WrittenReportsComeBackInOrder()
        {
            List<byte[]> sent = new List<byte[]>();
            BlockingCollection<DataRecievedEventArgs> received = new BlockingCollection<DataRecievedEventArgs>();
            this.usb.DeviceUSB_dataSent += (s, e) => sent.Add(((DataSendEventArgs)e).Data);
            this.usb.DeviceUSB_dataReceived += (s, e) => received.Add(e);
            this.Plug(true);
            this.usb.DeviceUSB_Config_VID_PID(0x04d8, 0x003f);
            byte[] data = Enumerable.Range(1, 64).Select(i => (byte)i).ToArray();

            this.usb.DeviceUsbHID.writeData(5, data);
            this.usb.DeviceUsbHID.writeData(6, new byte[] { 7, 8 });
            this.usb.DeviceUsbHID.writeData(7, new byte[66]);
            Assert.Same(data, sent[0]);
            Assert.Equal(2, sent.Count);
            DataRecievedEventArgs first, second;
            Assert.True(received.TryTake(out first, 5000));
            Assert.Equal(5, first.ReportID);
            Assert.Equal(data.Concat(new byte[1]).ToArray(), first.Data);
            Assert.True(received.TryTake(out second, 5000));
            Assert.Equal(6, second.ReportID);
            Assert.Equal(new byte[] { 7, 8 }.Concat(new byte[63]).ToArray(), second.Data);

            this.Plug(false);
            this.usb.DeviceUsbHID.writeData(8, data);
            Assert.Equal(2, sent.Count);
        }

        [Fact]
        public void FollowsPlugAndUnplugThroughDeviceChangeMessages()
        {
            int anyFound = 0, anyRemoved = 0;
            this.usb.anyDeviceUSB_found += (s, e) => anyFound++;
            this.usb.anyDeviceUSB_removed += (s, e) => anyRemoved++;
            using (Form form = new Form())
            {
                this.usb.DeviceUSB_Config_VID_PID(0x04d8, 0x003f);
                this.Plug(true);
                this.usb.RegisterHandle(form.Handle);
                Assert.Equal(1, this.found);

                this.Plug(false);
                this.DeviceChange(form, 0x8004);
                Assert.Equal(1, anyRemoved);
                Assert.Equal(1, this.removed);
                Assert.Null(this.usb.DeviceUsbHID);

                this.Plug(true);
                this.DeviceChange(form, 0x8000);
                Assert.Equal(1, anyFound);
                Assert.Equal(2, this.found);
                Assert.True(this.usb.UnregisterHandle());
            }
        }

        [Fact]
        public void DemoModeKeepsOneDemoWindowOpen()
        {
            this.usb.DeviceUSB_Config_VID_PID(0x04d8, 0x003f);
            Assert.True(this.Timer("timerFinal").Enabled);
            Timer timer1 = this.Timer("timer1");
            Assert.True(timer1.Enabled);
            timer1.Interval = 20;

            DemoVersionUSBHid first = DemoWindowAfterTicks();
            Assert.Same(first, DemoWindowAfterTicks());
            first.Close();
            DemoVersionUSBHid second = DemoWindowAfterTicks();
            Assert.NotSame(first, second);
            second.Close();
        }

        [Fact]
        public void ADisposedDeviceNeitherWritesNorReads()
        {
            this.Plug(true);
            DeviceUsbHID disposed = DeviceUsbHID.FindSpecifiedDevice(0x04d8, 0x003f);
            DeviceUsbHID open = DeviceUsbHID.FindSpecifiedDevice(0x04d8, 0x003f);
            BlockingCollection<object> readers = new BlockingCollection<object>();
            disposed.DataRecieved += (s, e) => readers.Add(s);
            open.DataRecieved += (s, e) => readers.Add(s);

            disposed.Dispose();
            Assert.Throws<HIDDeviceException>(() => disposed.Write(new SpecifiedOutputReport(disposed)));
            open.writeData(1, new byte[64]);
            object reader;
            Assert.True(readers.TryTake(out reader, 5000));
            Assert.Same(open, reader);
            Assert.False(readers.TryTake(out reader, 300));
            open.Dispose();
        }

        /// <summary>
        /// Lets timer1 tick for a while, then gives the one demo window open.
        /// </summary>
        private static DemoVersionUSBHid DemoWindowAfterTicks()
        {
            for (int i = 0; i < 30; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return Application.OpenForms.OfType<DemoVersionUSBHid>().Single();
        }

        private Timer Timer(string name)
        {
            return (Timer)typeof(EasyUSBHidNetClass).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.usb);
        }

        private void Plug(bool plugged)
        {
            string path = Path.Combine(this.devices, Device);
            if (plugged)
            {
                File.WriteAllText(path, string.Empty);
            }
            else
            {
                File.Delete(path);
            }
        }

        private void DeviceChange(Form form, int wParam)
        {
            Message m = Message.Create(form.Handle, 0x219, (IntPtr)wParam, IntPtr.Zero);
            this.usb.USBHidMensagens(ref m);
        }
    }
}
