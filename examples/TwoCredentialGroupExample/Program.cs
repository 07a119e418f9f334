using System;
using System.Drawing;
using System.Windows.Forms;
using IXVEVO.Server.MIK.UI;

namespace TwoCredentialGroupExample
{
    /// <summary>
    /// A window holding one TwoCredentialGroup: a pair of sign-in credentials that must both be
    /// given. Its delete button closes the window.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            TwoCredentialGroup group = new TwoCredentialGroup { firstCredential = "PIN", secondCredential = "Fingerprint", Dock = DockStyle.Top };
            group.deleteButtonClick += group_deleteButtonClick;
            Form form = new Form { Text = "Two credential group", ClientSize = new Size(420, group.Height + 20) };
            form.Controls.Add(group);
            Application.Run(form);
        }

        private static void group_deleteButtonClick(object sender, EventArgs e)
        {
            ((TwoCredentialGroup)sender).FindForm().Close();
        }
    }
}
