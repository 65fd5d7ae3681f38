using System.Drawing;
using System.Windows.Forms;

namespace DorviTro.Core.Windows.Forms
{
    /// <summary>
    /// Default splash screen of <see cref="Program{TMainForm}"/>: a borderless window in the middle
    /// of the screen showing the product name and version.
    /// </summary>
    public class SplashForm : Form
    {
        private Label labelProduct;

        public SplashForm()
        {
            this.labelProduct = new Label();
            this.labelProduct.Dock = DockStyle.Fill;
            this.labelProduct.TextAlign = ContentAlignment.MiddleCenter;
            this.labelProduct.Font = new Font(this.Font.FontFamily, 14F, FontStyle.Bold);
            this.labelProduct.Text = string.Format("{0}\n{1}", Application.ProductName, Application.ProductVersion);

            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ShowInTaskbar = false;
            this.Size = new Size(400, 200);
            this.Controls.Add(this.labelProduct);
        }
    }
}
