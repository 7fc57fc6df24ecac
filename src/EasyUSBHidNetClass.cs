/*
 * Wraps HID device detection in a designer component that tracks one device by vendor and product
 * ID. The host form calls RegisterHandle with its window handle and forwards WM_DEVICECHANGE
 * messages to USBHidMensagens. Arrivals and removals then re-run
 * Check_velranexDeviceUsbHID_Present, which searches for the device, raises DeviceUSB_found or
 * DeviceUSB_removed, and relays the device's data events through this component's own events.
 * Every search first runs OficializaVersao, which compares SerialNumber with a fixed list. For
 * unlisted values it enables two timers: one repeatedly shows a DemoVersionUSBHid window, and the
 * other later overwrites the vendor and product IDs.
 */
namespace easyUSBHidNetClass
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [ToolboxBitmap(typeof(EasyUSBHidNetClass), "USB1.bmp")]
    public class EasyUSBHidNetClass : Component
    {
        /// <summary>
        /// These are the Windows device-change message and its WParam codes for arrival and removal
        /// complete; USBHidMensagens ignores every other WParam value.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        [DisplayName("anyDeviceUSB_found")]
        [Category("Embedded Event")]
        [Description("The event that occurs when a usb hid device is found on the bus")]
        public event EventHandler anyDeviceUSB_found;

        [DisplayName("anyDeviceUSB_removed")]
        [Category("Embedded Event")]
        [Description("The event that occurs when a usb hid device is removed from the bus")]
        public event EventHandler anyDeviceUSB_removed;

        /// <summary>
        /// Both IDs stay 0 until DeviceUSB_Config_VID_PID sets them, so a search that runs earlier,
        /// for example from RegisterHandle, looks for vendor 0 and product 0.
        /// </summary>
        private int product_id = 0;
        private int vendor_id = 0;
        private Guid device_class = Win32Usb.HIDGuid;

        /// <summary>
        /// Holds the value returned by RegisterForUsbEvents. Dispose passes it to UnregisterHandle
        /// whether or not RegisterHandle ran, so at that point it may still be IntPtr.Zero.
        /// </summary>
        private IntPtr usb_event_handle;

        /// <summary>
        /// Replaced on every search by the result of FindSpecifiedDevice, with null meaning no
        /// match. A non-null value before a search is what makes a failed search count as a
        /// removal.
        /// </summary>
        private DeviceUsbHID specified_device = null;

        private IntPtr handle;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timerFinal;

        [DisplayName("DeviceUSB_found")]
        [Category("Embedded Event")]
        [Description("The event that occurs when a usb hid device with the specified vendor id and product id is found on the bus")]
        public event EventHandler DeviceUSB_found;

        [DisplayName("DeviceUSB_removed")]
        [Category("Embedded Event")]
        [Description("The event that occurs when a usb hid device is removed from the bus")]
        public event EventHandler DeviceUSB_removed;

        [DisplayName("DeviceUSB_dataReceived")]
        [Category("Embedded Event")]
        [Description("The event that occurs when data is received from the embedded system")]
        public event DataRecievedEventHandler DeviceUSB_dataReceived;

        [DisplayName("DeviceUSB_dataSent")]
        [Category("Embedded Event")]
        [Description("The event that occurs when data is send from the host to the embedded system")]
        public event EventHandler DeviceUSB_dataSent;

        public EasyUSBHidNetClass()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Adds itself to the container before creating its timers, so disposing the container also
        /// disposes this component.
        /// </summary>
        public EasyUSBHidNetClass(System.ComponentModel.IContainer container)
        {
            container.Add(this);
            this.InitializeComponent();
        }

        private int UsbHID_ProductId
        {
            get
            {
                return this.product_id;
            }
            set
            {
                this.product_id = value;
            }
        }

        private int UsbHID_VendorId
        {
            get
            {
                return this.vendor_id;
            }
            set
            {
                this.vendor_id = value;
            }
        }

        [Description("Device Class USB")]
        [Category("Embedded Details")]
        [DefaultValue("(none)")]
        public Guid DeviceClass
        {
            get
            {
                return this.device_class;
            }
        }

        [DefaultValue("(none)")]
        [Description("Device specified")]
        [Category("Embedded Details")]
        public DeviceUsbHID DeviceUsbHID
        {
            get
            {
                return this.specified_device;
            }
        }

        /// <summary>
        /// Registers for device-change notifications and then searches at once, so a device that is
        /// already plugged in is reported without waiting for an arrival message.
        /// </summary>
        public void RegisterHandle(IntPtr Handle)
        {
            this.usb_event_handle = Win32Usb.RegisterForUsbEvents(Handle, this.device_class);
            this.handle = Handle;
            this.Check_velranexDeviceUsbHID_Present();
        }

        /// <summary>
        /// Returns the result of UnregisterForUsbEvents for the value stored by RegisterHandle.
        /// </summary>
        public bool UnregisterHandle()
        {
            return Win32Usb.UnregisterForUsbEvents(this.usb_event_handle);
        }

        // Called from the form's WndProc method when a WM.DEVICECHANGE message is received
        // Checks the WParam value for added or removed device.
        public void USBHidMensagens(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                IntPtr devType = m.WParam; // WParam contains the event type i.e Added or removed			
                switch (devType.ToInt32())
                {
                    // The search re-runs only when anyDeviceUSB_found has a subscriber. Without
                    // one, an arrival does not refresh specified_device and does not raise
                    // DeviceUSB_found.
                    case DBT_DEVICEARRIVAL:
                        if (this.anyDeviceUSB_found != null)
                        {
                            this.anyDeviceUSB_found(this, new System.EventArgs());
                            this.Check_velranexDeviceUsbHID_Present();
                        }
                        break;
                    // Likewise, DeviceUSB_removed can only follow a removal when
                    // anyDeviceUSB_removed is handled.
                    case DBT_DEVICEREMOVECOMPLETE:
                        if (this.anyDeviceUSB_removed != null)
                        {
                            this.anyDeviceUSB_removed(this, new System.EventArgs());
                            this.Check_velranexDeviceUsbHID_Present();
                        }
                        break;
                }
            }
        }

        static int Sinaliza_Versao = 0;
        /// <summary>
        /// Null until SerialNumber is set; a null value matches no case in OficializaVersao and
        /// takes its default branch.
        /// </summary>
        string Serial_Number;

        /// <summary>
        /// Holds the single window that timer1_Tick keeps open. Its Closed handler resets this
        /// field to null, so the next tick opens a new window.
        /// </summary>
        DemoVersionUSBHid janelaFilha=null;

        /// <summary>
        /// Runs OficializaVersao first, so a SerialNumber change takes effect on the next search.
        /// Exceptions from the search, or from handlers of the events raised here, are printed to
        /// the console and not rethrown.
        /// </summary>
        public void Check_velranexDeviceUsbHID_Present()
        {
            OficializaVersao();

            try
            {
                // True when a device was held before this search. Only then can a failed search
                // raise DeviceUSB_removed, so a first search with nothing plugged in raises no
                // event.
                bool reconexão = false;

                if (specified_device != null)
                {
                    reconexão = true;
                }
                this.specified_device = easyUSBHidNetClass.DeviceUsbHID.FindSpecifiedDevice(this.vendor_id, this.product_id);
                if (this.specified_device != null)
                {
                    // Data events are relayed only if DeviceUSB_found has a subscriber at search
                    // time. If that subscriber is added later, no data is relayed until the next
                    // successful search.
                    if (this.DeviceUSB_found != null)
                    {
                       
                        this.DeviceUSB_found(this, new System.EventArgs());
                        this.specified_device.DataRecieved += new DataRecievedEventHandler(this.DataRecieved);
                        this.specified_device.DataSend += new DataSendEventHandler(this.DataSend);
                    }

                }
                else if (this.DeviceUSB_removed != null)
                {
                    if (reconexão)
                    {
                        this.DeviceUSB_removed(this, new System.EventArgs());
                    }
                }
            }
            catch (Exception oE)
            {
                Console.WriteLine(oE.ToString());
            }
        }

        /// <summary>
        /// Forwards the event with the DeviceUsbHID as sender, not this component.
        /// </summary>
        private void DataRecieved(object sender, DataRecievedEventArgs args)
        {
            if (this.DeviceUSB_dataReceived != null)
            {
                this.DeviceUSB_dataReceived(sender, args);
            }
        }

        /// <summary>
        /// DataSendEventArgs derives from EventArgs, so it passes through the plain EventHandler of
        /// DeviceUSB_dataSent; handlers cast args to read Data.
        /// </summary>
        private void DataSend(object sender, DataSendEventArgs args)
        {
            if (this.DeviceUSB_dataSent != null)
            {
                this.DeviceUSB_dataSent(sender, args);
            }
        }

        /// <summary>
        /// Stores the new IDs and searches at once. If a device was held and none matches the new
        /// IDs, the search raises DeviceUSB_removed because reconexão is true.
        /// </summary>
        public void DeviceUSB_Config_VID_PID(int VID, int PID)
        {
            this.UsbHID_VendorId = VID;
            this.UsbHID_ProductId = PID;
            this.Check_velranexDeviceUsbHID_Present();
        }
        
        /// <summary>
        /// Write-only; OficializaVersao reads it at the start of each search.
        /// </summary>
        public string SerialNumber
        {       
            set
            {                              
                Serial_Number = value;                                             
            }
        }
           
        #region Funções de Diagnóstico de Versão

        /// <summary>
        /// Brings the open window to the front, or creates and shows one when none is open. It runs
        /// every 150000 ms (2.5 minutes) while timer1 is enabled.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (janelaFilha != null)
            {
                janelaFilha.Activate();
            }
            else
            {
                janelaFilha = new easyUSBHidNetClass.DemoVersionUSBHid();
                janelaFilha.Closed += (s, a) => janelaFilha = null;
                janelaFilha.Show();
            }
        }


        /// <summary>
        /// Each listed string disables both timers, and any other value, null included, enables
        /// them. Because this runs on every search, a later search with a listed SerialNumber stops
        /// timers that were enabled earlier.
        /// </summary>
        private void OficializaVersao()
        {
            switch (Serial_Number)
            {
                #region {6FE5DD5B-5777-4709-A45C-BC018E478FD1}
                case "{6FE5DD5B-5777-4709-A45C-BC018E478FD1}":
                    Sinaliza_Versao = 1;
                    this.timer1.Enabled = false;
                    this.timerFinal.Enabled = false;
                    break;
                #endregion
                #region {31A8A44D-4DB7-46E4-86CC-8EDA08408F03}
                case "{31A8A44D-4DB7-46E4-86CC-8EDA08408F03}":
                    Sinaliza_Versao = 1;
                    this.timer1.Enabled = false;
                    this.timerFinal.Enabled = false;
                    break;
                #endregion
                #region { FE29A88A-1FD3-4181-964B-9EAC39C4DCC6}
                case "{FE29A88A-1FD3-4181-964B-9EAC39C4DCC6}":
                    Sinaliza_Versao = 1;
                    this.timer1.Enabled = false;
                    this.timerFinal.Enabled = false;
                    break;
                #endregion
                #region {BAF40B4C-8358-4BE0-A651-0908D27A6C7E}
                case "{BAF40B4C-8358-4BE0-A651-0908D27A6C7E}":
                    Sinaliza_Versao = 1;
                    this.timer1.Enabled = false;
                    this.timerFinal.Enabled = false;
                    break;
                #endregion
                #region {7A6F50FC-FDB9-4E62-BFBF-FCE0E7D82A28}
                case "{7A6F50FC-FDB9-4E62-BFBF-FCE0E7D82A28}":
                    Sinaliza_Versao = 1;
                    this.timer1.Enabled = false;
                    this.timerFinal.Enabled = false;
                    break;
                #endregion
                #region {77DA9BBB-03B4-40C6-94C9-2894A47F314D}
                case "{77DA9BBB-03B4-40C6-94C9-2894A47F314D}":
                    Sinaliza_Versao = 1;
                    this.timer1.Enabled = false;
                    this.timerFinal.Enabled = false;
                    break;
                #endregion
                #region {F11F8AD9-F7D5-4F4C-98A3-2F3A52AEDF80}
                case "{F11F8AD9-F7D5-4F4C-98A3-2F3A52AEDF80}":
                    Sinaliza_Versao = 1;
                    this.timer1.Enabled = false;
                    this.timerFinal.Enabled = false;
                    break;
                #endregion
                #region {61E37A38-F132-4EAE-AF05-7F95E89D679D}
                case "{61E37A38-F132-4EAE-AF05-7F95E89D679D}":
                    Sinaliza_Versao = 1;
                    this.timer1.Enabled = false;
                    this.timerFinal.Enabled = false;
                    break;
                #endregion
                #region {DB670217-8BF1-4FE5-8046-61F78E087575}
                case "{DB670217-8BF1-4FE5-8046-61F78E087575}":
                    Sinaliza_Versao = 1;
                    this.timer1.Enabled = false;
                    this.timerFinal.Enabled = false;
                    break;
                #endregion
                #region {4D1ACE45-BDDC-4ADD-8CC8-5105854C9FB0}
                case "{4D1ACE45-BDDC-4ADD-8CC8-5105854C9FB0}":
                    Sinaliza_Versao = 1;
                    this.timer1.Enabled = false;
                    this.timerFinal.Enabled = false;
                    break;
                #endregion
                default:
                    Sinaliza_Versao = 1;
                    this.timer1.Enabled = true;
                    this.timerFinal.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Overwrites the vendor and product IDs with fixed values without searching, so they apply
        /// from the next search on. It then blocks the UI thread for 10 seconds, since Windows
        /// Forms timers tick there. Finally it cuts the interval from 1800000 ms (30 minutes) to
        /// 5000 ms, so the block repeats about 5 seconds after each tick ends.
        /// </summary>
        private void timerFinal_Tick(object sender, EventArgs e)
        {
            UsbHID_VendorId = 35125;
            UsbHID_ProductId = 29810;
            System.Threading.Thread.Sleep(10000);
            this.timerFinal.Interval = 5000;
        }
        #endregion

        /// <summary>
        /// Unregisters device notifications regardless of disposing, and disposes the timers
        /// through components only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.UnregisterHandle();
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both timers start disabled, which is the Windows Forms default, until OficializaVersao
        /// enables them. timer1 then ticks every 150000 ms, and timerFinal first ticks after
        /// 1800000 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timerFinal = new System.Windows.Forms.Timer(this.components);
            //
            // timer1
            //
            this.timer1.Interval = 150000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            //
            // timerFinal
            //
            this.timerFinal.Interval = 1800000;
            this.timerFinal.Tick += new System.EventHandler(this.timerFinal_Tick);
        }
    }
}
