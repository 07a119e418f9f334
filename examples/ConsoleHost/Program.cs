using System;
using System.Windows.Forms;
using IXVEVO.Server.MIK.UI.Templates.WizardTemplate;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace ConsoleHost
{
    /// <summary>
    /// Does the console's part in opening a wizard: connects to the server (the stand-in), fills
    /// the named values the console fills, and shows the wizard dialog with the custom data given
    /// on the command line ("&lt;feature display name&gt;,&lt;Create|Edit&gt;").
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ConsoleHost \"<feature display name>,<Create|Edit>\"");
                return 2;
            }
            WqlConnectionManager connection = new WqlConnectionManager();
            connection.Connect(Environment.MachineName);
            connection.NamedValueDictionary["ServerName"] = Environment.MachineName;
            connection.NamedValueDictionary["ConnectedSiteCode"] = "ABC";
            try
            {
                ShowWizard(connection, args[0]);
                return 0;
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is System.IO.FileNotFoundException)
            {
                // The wizard is WPF, which this runtime (Mono) does not have.
                Console.Error.WriteLine("The wizard cannot open here: " + ex.Message);
                return 1;
            }
        }

        private static void ShowWizard(WqlConnectionManager connection, string customData)
        {
            using (WizardTemplate2 wizard = new WizardTemplate2(connection, customData))
            {
                Console.WriteLine("Opening the wizard for \"{0}\" on {1}", customData, connection.NamedValueDictionary["ServerName"]);
                wizard.ShowDialog();
            }
        }
    }
}
