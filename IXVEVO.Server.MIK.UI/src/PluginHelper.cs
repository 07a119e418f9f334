using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.UI
{
    /// <summary>
    /// Helpers the plugin wizards share: the SDK start, checks of a plugin dictionary against its
    /// defaults, and the deploy windows of baselines and task sequences.
    /// </summary>
    public static class PluginHelper
    {
        /// <summary>
        /// The SDK instance for the console's connection; null (after telling the user) when the
        /// site cannot be reached.
        /// </summary>
        public static MIKCore InitialiseSDK(System.Windows.Forms.Form owner, ConnectionManagerBase connection)
        {
            MIKCore mikCore = MIKCore.GetInstance(connection);
            if (mikCore == null)
            {
                System.Windows.Forms.MessageBox.Show(owner, "Unable to connect to the site server.", owner.Text,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            return mikCore;
        }

        /// <summary>
        /// Lets the user pick the baseline the policy goes into (a new policy may also name a new
        /// baseline, which is created) and makes it the selected baseline. False when cancelled.
        /// </summary>
        public static bool InitialiseBaseline(System.Windows.Forms.Form owner, ref BaselineConfigurationItem baseline, ConnectionManagerBase connection,
            bool editPolicy, FeatureType featureType, MIKCore mikCore)
        {
            baseline = BaselineUIHelper.SelectBaseline(connection, mikCore, featureType, !editPolicy);
            if (baseline == null)
            {
                LogService.GetInstance().Info("No configuration baseline selected.");
                return false;
            }
            BaselineHelper.SelectedBaselineConfigurationItem = baseline;
            return true;
        }

        /// <summary>
        /// True when the dictionary holds every key of the defaults (no defaults: any dictionary).
        /// </summary>
        public static bool ValidateDictionaryData(Dictionary<string, object> defaultData, Dictionary<string, dynamic> pluginData)
        {
            return pluginData != null && (defaultData == null || defaultData.Keys.All(pluginData.ContainsKey));
        }

        /// <summary>
        /// Adds each default key the dictionary lacks, with its default value.
        /// </summary>
        public static void updateDictionaryData(Dictionary<string, object> defaultData, Dictionary<string, dynamic> pluginData)
        {
            foreach (var pair in defaultData.Where(pair => !pluginData.ContainsKey(pair.Key)))
            {
                pluginData.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Opens the task-sequence deploy dialog for the saved packages (name to package ID).
        /// </summary>
        public static void TSDeployHandler(Dictionary<string, string> tsPackages, MIKCore mikCore)
        {
            if (tsPackages == null || tsPackages.Count == 0)
            {
                LogService.GetInstance().Error("No saved task sequence to deploy.");
                return;
            }
            ShowDialog("Deploy Task Sequence", new TaskSequenceDeploymentDialog(tsPackages, mikCore));
        }

        /// <summary>
        /// Deploys the named image assistant task sequence to the collection through the
        /// distribution point; true when it is deployed.
        /// </summary>
        public static bool GALRIREXDeployHandler(MIKCore mikCore, string taskSequenceName, string distributionPoint, string collectionName)
        {
            return mikCore.DeployTSPackage(FeatureType.DLTS, mikCore.GetTSPackageID(taskSequenceName), collectionName, distributionPoint) == MIKResult.SUCCESS;
        }

        /// <summary>
        /// Opens a window that deploys the baseline to the collection chosen in it.
        /// </summary>
        public static void DeployHandler2(BaselineConfigurationItem baseline, MIKCore mikCore)
        {
            if (baseline == null || mikCore == null)
            {
                LogService.GetInstance().Error("No saved baseline to deploy.");
                return;
            }
            ComboBox collections = new ComboBox { ItemsSource = mikCore.GetAllCollectionNames(), SelectedIndex = 0, Margin = new Thickness(0, 5, 0, 5) };
            TextBlock status = new TextBlock();
            Button deploy = new Button { Content = "Deploy", Width = 75, HorizontalAlignment = HorizontalAlignment.Right };
            deploy.Click += (sender, e) =>
            {
                MIKResult result = mikCore.DeployPolicy(baseline, mikCore.GetCollectionID((string)collections.SelectedItem));
                status.Text = string.Format(result == MIKResult.SUCCESS ? "Deployed {0}" : "Failed to deploy {0}", baseline.Name);
            };
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "Collection:" });
            panel.Children.Add(collections);
            panel.Children.Add(status);
            panel.Children.Add(deploy);
            ShowDialog("Deploy " + baseline.Name, panel);
        }

        private static void ShowDialog(string title, object content)
        {
            new Window
            {
                Title = title,
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 300,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            }.ShowDialog();
        }
    }

    /// <summary>
    /// The baseline picker of the wizards.
    /// </summary>
    public static class BaselineUIHelper
    {
        /// <summary>
        /// Shows the site's baselines (for an existing policy only those holding the feature's
        /// policy) and returns the one chosen; with allowNew a name typed in creates an empty
        /// baseline. The choice is remembered in the user registry, where the next picker finds it
        /// (BaselineHelper.GetRememberedBaseline). Null when cancelled or nothing was chosen.
        /// </summary>
        public static BaselineConfigurationItem SelectBaseline(ConnectionManagerBase connection, MIKCore mikCore, FeatureType featureType, bool allowNew)
        {
            List<BaselineConfigurationItem> baselines = mikCore.GetAllConfigurationBaselines()
                .Where(b => allowNew || BaselineHelper.IsPolicyPresent(featureType, b, mikCore)).ToList();
            var names = new System.Windows.Forms.ComboBox
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                DropDownStyle = allowNew ? System.Windows.Forms.ComboBoxStyle.DropDown : System.Windows.Forms.ComboBoxStyle.DropDownList
            };
            names.Items.AddRange(baselines.Select(b => (object)b.Name).ToArray());
            BaselineConfigurationItem remembered = BaselineHelper.GetRememberedBaseline(mikCore);
            names.SelectedIndex = baselines.FindIndex(b => remembered != null && b.Name == remembered.Name);
            var ok = new System.Windows.Forms.Button { Text = "OK", DialogResult = System.Windows.Forms.DialogResult.OK, Dock = System.Windows.Forms.DockStyle.Right };
            var dialog = new System.Windows.Forms.Form
            {
                Text = string.Format("{0}: configuration baseline", MIKPlugin.GetPluginName(featureType)),
                Width = 400,
                Height = 120,
                AcceptButton = ok,
                FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog,
                StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
            };
            dialog.Controls.Add(ok);
            dialog.Controls.Add(names);
            string name;
            using (dialog)
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK || names.Text.Trim().Length == 0)
                {
                    return null;
                }
                name = names.Text.Trim();
            }
            BaselineConfigurationItem baseline = baselines.FirstOrDefault(b => b.Name == name);
            if (baseline == null && allowNew && mikCore.CreateEmptyBaseline(name, out baseline) != MIKResult.SUCCESS)
            {
                LogService.GetInstance().Error(string.Format("Unable to create baseline {0} on {1}", name, connection?.NamedValueDictionary["ServerName"]));
                return null;
            }
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(BaselineHelper.BaselineRegistryPath))
            {
                key.SetValue(BaselineHelper.BaselineName, baseline.Name);
                key.SetValue(BaselineHelper.BaselineUniqueName, baseline.UniqueID);
            }
            return baseline;
        }
    }
}
