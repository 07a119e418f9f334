using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.Recipe.Management;
using IXVEVO.Server.MIK.Report;
using IXVEVO.Server.MIK.UI.Templates.WizardTemplate;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.Win32;

namespace ConsoleHost
{
    /// <summary>
    /// Does the console's part in opening a wizard: connects to the server (the stand-in), records
    /// the connection as the console's last one, fills the named values the console fills, and
    /// shows the wizard dialog with the custom data given on the command line
    /// ("&lt;feature display name&gt;,&lt;Create|Edit&gt;"), or, as the console's report node,
    /// opens a report page ("report hardware|bulletin"), or opens the recipe page ("recipes").
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 1 && !(args.Length == 2 && args[0] == "report" && (args[1] == "hardware" || args[1] == "bulletin")))
            {
                Console.Error.WriteLine("usage: ConsoleHost \"<feature display name>,<Create|Edit>\" | report hardware|bulletin | recipes");
                return 2;
            }
            WqlConnectionManager connection = new WqlConnectionManager();
            connection.Connect(Environment.MachineName);
            string siteCode = GetSiteCode(connection, Environment.MachineName);
            RecordConnection(Environment.MachineName, siteCode);
            connection.NamedValueDictionary["ServerName"] = Environment.MachineName;
            connection.NamedValueDictionary["ConnectedSiteCode"] = siteCode;
            if (args.Length == 2)
            {
                return ShowReport(connection, args[1]);
            }
            if (args[0] == "recipes")
            {
                return ShowRecipes();
            }
            try
            {
                ShowWizard(connection, args[0]);
                return 0;
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException)
            {
                // The wizard is WPF, which this runtime (Mono) does not have.
                Console.Error.WriteLine("The wizard cannot open here: " + ex.Message);
                return 1;
            }
        }

        /// <summary>The code of the site whose server the console connected to, as the server reports it.</summary>
        private static string GetSiteCode(WqlConnectionManager connection, string serverName)
        {
            foreach (IResultObject site in connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_Site"))
            {
                if (string.Equals(site["ServerName"].StringValue, serverName, StringComparison.OrdinalIgnoreCase))
                {
                    return site["SiteCode"].StringValue;
                }
            }
            return null;
        }

        /// <summary>
        /// The console's last connection, which it keeps in the user registry; the SDK connects
        /// through it where the code asks for MIKCore without a connection.
        /// </summary>
        private static void RecordConnection(string serverName, string siteCode)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\ConfigMgr10\AdminUI\MRU\1"))
            {
                key.SetValue("ServerName", serverName);
                key.SetValue("SiteCode", siteCode);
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

        /// <summary>The console's report node: the report utilities get the connection, then the page opens.</summary>
        private static int ShowReport(WqlConnectionManager connection, string report)
        {
            ReportUtils.Initialise(connection);
            try
            {
                ShowReportPage(report);
                return 0;
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException)
            {
                // The report pages are WPF, which this runtime (Mono) does not have.
                Console.Error.WriteLine("The report page cannot open here: " + ex.Message);
                return 1;
            }
        }

        private static void ShowReportPage(string report)
        {
            UserControl page;
            if (report == "bulletin")
            {
                page = new BulletinReportPage();
            }
            else
            {
                page = new HardwareReport { CollectionList = new ObservableCollection<string>(ReportUtils.GetAllCollectionNames()) };
            }
            Console.WriteLine("Opening the {0} report on {1}", report, Environment.MachineName);
            new Window { Title = "IXVEVO Reports", Content = page, Width = 900, Height = 600 }.ShowDialog();
        }

        /// <summary>
        /// The console's recipe page: a browser whose page script calls RecipeManager. RecipeManager
        /// connects through the console's last connection; the page comes from the recipe service
        /// named by RECIPE_ENV.
        /// </summary>
        private static int ShowRecipes()
        {
            try
            {
                ShowRecipePage();
                return 0;
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException)
            {
                // The page is a WPF browser, which this runtime (Mono) does not have.
                Console.Error.WriteLine("The recipe page cannot open here: " + ex.Message);
                return 1;
            }
        }

        private static void ShowRecipePage()
        {
            WebBrowser browser = new WebBrowser();
            browser.ObjectForScripting = new RecipeManager(browser);
            string service = Environment.GetEnvironmentVariable("RECIPE_ENV");
            if (Uri.IsWellFormedUriString(service, UriKind.Absolute))
            {
                browser.Navigate(new Uri(service));
            }
            Console.WriteLine("Opening the recipe page on {0}", Environment.MachineName);
            new Window { Title = "IXVEVO Recipes", Content = browser, Width = 900, Height = 600 }.ShowDialog();
        }
    }
}
