using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using IXVEVO.Server.MIK.UI;

namespace TwoCredentialGroupExample
{
    /// <summary>
    /// A window holding one TwoCredentialGroup: a pair of sign-in credentials that must both be
    /// given. Its delete button closes the window. With a file name argument the window is saved
    /// to that PNG once shown, and closes.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            TwoCredentialGroup group = new TwoCredentialGroup { firstCredential = "PIN", secondCredential = "Fingerprint", Dock = DockStyle.Top };
            Form form = new Form { Text = "Two credential group", ClientSize = new Size(420, group.Height + 20) };
            group.deleteButtonClick += (sender, e) => form.Close();
            form.Controls.Add(group);
            if (args.Length > 0)
            {
                form.Shown += (sender, e) =>
                {
                    Application.DoEvents();
                    Rectangle area = form.RectangleToScreen(form.ClientRectangle);
                    using (Bitmap picture = new Bitmap(area.Width, area.Height))
                    using (Graphics graphics = Graphics.FromImage(picture))
                    {
                        graphics.CopyFromScreen(area.Location, Point.Empty, area.Size);
                        picture.Save(args[0], ImageFormat.Png);
                    }
                    form.Close();
                };
            }
            Application.Run(form);
        }
    }
}
