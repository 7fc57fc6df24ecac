namespace easyUSBHidNetClass
{
    using System.Windows.Forms;

    /// <summary>
    /// The window that the component shows in demo mode, when no serial is set.
    /// </summary>
    public class DemoVersionUSBHid : Form
    {
        public DemoVersionUSBHid()
        {
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            label.Text = "This is the demo version of the EasyUSBHidNetClass component.";
            this.Controls.Add(label);
            this.Text = "EasyUSBHidNetClass - demo version";
        }
    }
}
