/*
 * Hosts a plugin-driven policy wizard in a Windows Forms dialog that embeds a WPF wizard control.
 * On load it reads the feature and action from the custom form data, connects the SDK core,
 * selects or loads a configuration baseline or task sequence, creates the plugin UI and appends
 * summary and deploy pages to the plugin's navigation. Save runs the plugin's save on a worker
 * thread against a copy of the plugin's property dictionaries. On success it records the live
 * properties as the last saved state. Closing compares that state with the live dictionaries and
 * asks before discarding changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Controls;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UI.Templates.PluginFactory;
using IXVEVO.Server.MIK.UI.Templates.WizardTemplate.Properties;
using IXVEVO.Server.MIK.UI.Templates;
using WPFUserControls;
using WPFUserControls.Helper;

using System.Reflection;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.UI.Templates.WizardTemplate
{
    public class WizardTemplate2 : SmsCustomDialog
    {
        #region Private Variables

        /// <summary>
        /// Created in Load by the factory and null until then. It is reset to null when the BIOS
        /// password step fails, which makes FormClosing skip its unsaved-data check.
        /// </summary>
        private IPluginWizardUI pluginUI;
        private MIKCore objMIKCore;
        /// <summary>
        /// True when the custom form data asks for EDIT. It is set to true after the first
        /// successful save, so later saves from the same window take the update path.
        /// </summary>
        private bool editPolicy;
        private FeatureType featureType;
        private PluginActionType actionType;
        /// <summary>
        /// Snapshot of each feature's properties as last loaded or saved, which FormClosing
        /// compares against the live plugin dictionaries. Load replaces it, and each successful
        /// save refreshes it entry by entry.
        /// </summary>
        private Dictionary<FeatureType, Dictionary<string, object>> lastSavedPropertiesDictionaryMap;
        /// <summary>
        /// Fallback source of the feature and action text, used when reading CustomFormData throws.
        /// </summary>
        private string customFormDataParam;
        /// <summary>
        /// Connection passed in by the caller. When it is null, InitialiseCMConnection replaces it
        /// with the dialog's own ConnectionManager.
        /// </summary>
        private ConnectionManagerBase connectionManagerParam;
        /// <summary>
        /// When a baseline is supplied through the constructor, the baseline selection in
        /// InitialisePolicyCreation and LoadPolicy is skipped.
        /// </summary>
        private BaselineConfigurationItem configurationBaseline;
        /// <summary>
        /// Name returned by a task sequence plugin when it loads. It is passed to the save in place
        /// of a baseline.
        /// </summary>
        private string taskSequence = null;
        private NavigationNode2 startNode;
        /// <summary>
        /// Appended as the last content page for baseline policies. Edit mode opens the wizard
        /// directly on it.
        /// </summary>
        private readonly NavigationNode2 summaryNode = new NavigationNode2()
        {
            Parent = null,
            Title = "Summary",
            Children = null,
            PageControl = new PluginSummaryView(),
            Icon = Resources.Summary
        };

        /// <summary>
        /// Hidden page selected after a successful save. Its completion window raises DeployPolicy.
        /// </summary>
        private readonly NavigationNode2 deployNode = new NavigationNode2()
        {
            Parent = null,
            Title = "Deploy",
            Children = null,
            Hide = true,
            PageControl = new PolicySaveCompletionWindow()
        };

        /// <summary>
        /// Copied into the completion page's HideDeployButton, so true hides the deploy button.
        /// </summary>
        private bool launchedFromSCCM;

        /// <summary>
        /// Designer container. InitializeComponent never assigns it, so it stays null and Dispose
        /// skips it.
        /// </summary>
        private IContainer components = null;
        private ElementHost wizardControlHost;
        private WizardTemplateControl wizardTemplateControl;

        #endregion

        /// <summary>
        /// Shared by every constructor. It builds the controls and wires Load, FormClosing and
        /// SizeChanged, then creates an empty last-saved map so the field is not null before Load
        /// replaces it.
        /// </summary>
        private void InitialiseTemplateForm()
        {
            //initialise UI.
            InitializeComponent();
            lastSavedPropertiesDictionaryMap = new Dictionary<FeatureType, Dictionary<string, object>>();
        }

        public WizardTemplate2()
        {
            // The connection is null here, so InitialiseCMConnection fills it from the dialog's
            // ConnectionManager.
            launchedFromSCCM = true;
            InitialiseTemplateForm();
            connectionManagerParam = null;
        }

        public WizardTemplate2(ConnectionManagerBase cmBase, string customDataParam)
        {
            launchedFromSCCM = true;
            InitialiseTemplateForm();
            connectionManagerParam = cmBase;
            customFormDataParam = customDataParam;
        }

        /// <summary>
        /// Used for nested launches such as the BIOS password wizard. The baseline is handed over
        /// so no selection dialog appears, and the last argument overrides the true that is set
        /// first.
        /// </summary>
        public WizardTemplate2(ConnectionManagerBase cmBase, BaselineConfigurationItem baselineItem, string customDataParam, bool launchedFromSCCM)
        {
            this.launchedFromSCCM = true;
            InitialiseTemplateForm();
            connectionManagerParam = cmBase;
            configurationBaseline = baselineItem;
            customFormDataParam = customDataParam;
            this.launchedFromSCCM = launchedFromSCCM;
        }
        #region Private Functions
        /// <summary>
        /// First step of Load: resolves the connection, reads the feature and action, and
        /// initialises the SDK core. On an unknown feature or a missing core it queues Close with
        /// BeginInvoke and returns without throwing. The queued Close runs only after the Load
        /// handler has returned.
        /// </summary>
        private void InitialiseCMConnection()
        {
            LogService.GetInstance().Info(string.Format("{0}", MethodBase.GetCurrentMethod().Name));
            //Use connection manager from TPX.In case of TPX it will be null,so use SmsCustomDialog's connAman
            if (connectionManagerParam == null)
            {
                connectionManagerParam = this.ConnectionManager;
            }
            // Reading CustomFormData may throw. Any exception falls back to the string given to
            // the constructor.
            try
            {
                featureType = SCCMCustomDataHelper.GetFeatureType(this.CustomFormData);
                actionType = SCCMCustomDataHelper.GetActionType(this.CustomFormData);
            }
            catch
            {
                featureType = SCCMCustomDataHelper.GetFeatureType(customFormDataParam);
                actionType = SCCMCustomDataHelper.GetActionType(customFormDataParam);
            }
            //Check for supported plugins
            if (featureType == FeatureType.Unknown)
            {
                LogService.GetInstance().Error("Unable to initialise plugin.");
                MessageBox.Show(Resources.PolicyNotImplementedMessage, Resources.Error);
                this.BeginInvoke(new MethodInvoker(Close));
                return;
            }
            //Check whether creating or editing a policy
            if (actionType == PluginActionType.EDIT)
            {
                editPolicy = true;
            }
            else
            {
                editPolicy = false;
            }
            //retrieve the MIK Core instance 
            LogService.GetInstance().Info("MIKCore get Instance called.");
            objMIKCore = PluginHelper.InitialiseSDK(this, connectionManagerParam);
            if (objMIKCore == null)
            {
                LogService.GetInstance().Error("Unable to create MIK instance");
                this.BeginInvoke(new MethodInvoker(Close));
                return;
            }
            IntelAuthenticateHelper.Init(objMIKCore);

            // Both values are read from the connection's named-value dictionary, cast to string
            // and only logged.
            string applicationServerName = (string)(connectionManagerParam.NamedValueDictionary["ServerName"]);
            string siteCode = (string)(connectionManagerParam.NamedValueDictionary["ConnectedSiteCode"]);
            LogService.GetInstance().Info(string.Format("Server Name = {0}, Site Code = {1}", applicationServerName, siteCode));
        }

        /// <summary>
        /// Sets a fixed feature with the CREATE action and initialises the core with no connection,
        /// so editPolicy ends up false. A missing core queues Close the same way as
        /// InitialiseCMConnection does.
        /// </summary>
        private void InitialiseFakeCMConnection()
        {
            featureType = FeatureType.ExtScriptsConfig;
            actionType = PluginActionType.CREATE;
            if (actionType == PluginActionType.EDIT)
            {
                editPolicy = true;
            }
            else
            {
                editPolicy = false;
            }
            //retrieve the MIK Core instance 
            LogService.GetInstance().Info("MIKCore get Instance called.");
            objMIKCore = PluginHelper.InitialiseSDK(this, null);
            if (objMIKCore == null)
            {
                LogService.GetInstance().Error("Unable to create MIK instance");
                this.BeginInvoke(new MethodInvoker(Close));
                return;
            }
            IntelAuthenticateHelper.Init(objMIKCore);
        }

        /// <summary>
        /// Returns false only when the helper's baseline initialisation reports cancel, and Load
        /// turns that into PolicyNotInitializedException. With a baseline already supplied, it only
        /// sets the window title from the feature and the baseline name.
        /// </summary>
        private bool InitialisePolicyCreation()
        {
            if (configurationBaseline == null)
            {
                if (!PluginHelper.InitialiseBaseline(this, ref configurationBaseline, connectionManagerParam, editPolicy, featureType, objMIKCore))
                {
                    // Cancel was clicked,exit policy creation
                    return false;
                }
            }
            //Set form title
            this.Text = SDKCore.MIKPlugin.GetPolicyName(featureType, configurationBaseline.Name);
            return true;
        }

        /// <summary>
        /// Runs only in edit mode for baseline policies. It makes sure a baseline exists, asks the
        /// plugin data manager to read the saved properties, and logs every supported feature's
        /// dictionary. Each failure is raised as PolicyNotInitializedException, and Load's catch
        /// then closes the form.
        /// </summary>
        private void LoadPolicy()
        {
            //Load the policy, return false if it don't exist and close the Plugin UI.
            if (configurationBaseline == null)
            {
                // The last argument is the negation of editPolicy, which is true on this path, so
                // false is passed.
                configurationBaseline = BaselineUIHelper.SelectBaseline(connectionManagerParam, objMIKCore, featureType, !editPolicy);
            }
            if (configurationBaseline == null)
            {
                throw new PolicyNotInitializedException("No Configuration Baseline Selected");
            }
            objMIKCore.GetSpecificConfigurationItemFromBaseline(featureType, configurationBaseline);

            //Request the plugin to retrieve the policy properties.

            List<string> failedPolicyList;
            if (!pluginUI.PluginDataManager.RetrievePolicy(objMIKCore, configurationBaseline, out failedPolicyList))
            {
                string pluginName = MIKPlugin.GetPluginName(featureType);
                // The user sees this message before the exception closes the form, and Load's
                // catch also writes it to the log.
                string message = string.Format(Resources.PolicyDoesNotExistFormatMessage,
                    pluginName, configurationBaseline.Name);
                MessageBox.Show(message, pluginName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                throw new PolicyNotInitializedException(message);
            }

            // A feature whose dictionary is null is skipped. Each key and value is logged on its
            // own tab-indented line.
            foreach (FeatureType ft in pluginUI.PluginDataManager.SupportedFeatureList)
            {
                LogService.GetInstance().Info("Retrieved dictionary for policy {0} =", MIKPlugin.GetPluginName(ft));

                Dictionary<string, object> dict = pluginUI.PluginDataManager.GetDictionary(ft);
                if (dict != null)
                {
                    foreach (KeyValuePair<string, object> pair in dict)
                    {
                        LogService.GetInstance().Info(string.Format("\t{0} => {1}", pair.Key, pair.Value));
                    }
                }
            }
            //Set form title
            this.Text = SDKCore.MIKPlugin.GetPolicyName(featureType, configurationBaseline.Name);
        }

        /// <summary>
        /// Applies only to plugins that need a BIOS password. When creating, it ensures the
        /// baseline has a BIOS password policy, opening a nested BIOS Password wizard over the same
        /// baseline if none exists, and copies the password status properties into the plugin.
        /// Then, in both create and edit mode, it gives the baseline's password to the plugin or
        /// fails.
        /// </summary>
        private void LaunchBaselinePasswordWorkflow()
        {
            LogService.GetInstance().Info(string.Format("{0}", MethodBase.GetCurrentMethod().Name));
            string baselinePassword = null;

            if (!editPolicy && pluginUI.BiosPasswordRequired)
            {
                //if 'BIOS Password' policy is there use the password from 'BIOS Password' policy
                if (BaselineHelper.IsPolicyPresent(FeatureType.BiosPassword, configurationBaseline, objMIKCore))
                {
                    baselinePassword = BaselineHelper.GetBaselinePassword(configurationBaseline, featureType, objMIKCore);
                }
                else
                {
                    // Launch Configure BIOS Password Policy before creating this policy
                    this.Visible = false;
                    // This window is hidden while the nested modal wizard runs, and the false
                    // launch flag makes that wizard show its deploy button. The nested wizard's
                    // result is not checked here; the password lookup below decides.
                    WizardTemplate2 wizard = new WizardTemplate2(connectionManagerParam, configurationBaseline, "BIOS Password,Create", false);
                    wizard.ShowDialog();
                }

                //If BIOS password policy is already created for this baseline, password status must be retrieved so that dependent policy can inherit it.
                if (BaselineHelper.IsPolicyPresent(FeatureType.BiosPasswordStatus, configurationBaseline, objMIKCore))
                {
                    Dictionary<string, object> properties;
                    // The status properties are read from the helper's selected baseline item and
                    // stored in the plugin's data manager, so the dependent policy inherits them.
                    // A null result leaves the plugin's entry unchanged.
                    objMIKCore.RetrievePluginProperties(FeatureType.BiosPasswordStatus, BaselineHelper.SelectedBaselineConfigurationItem, out properties, true);
                    if (properties != null)
                    {
                        pluginUI.PluginDataManager[FeatureType.BiosPasswordStatus] = properties;
                    }
                }
            }

            // if selected baseline already has a password then use it, else user already selected/created in the above step use that.
            if (pluginUI.BiosPasswordRequired)
            {
                // Read again after the nested wizard, so a password created there is picked up.
                baselinePassword = BaselineHelper.GetBaselinePassword(configurationBaseline, featureType, objMIKCore);

                if (baselinePassword != null)
                {
                    pluginUI.BaselineBiosPassword = baselinePassword;
                }
                else
                {
                    string pluginName = MIKPlugin.GetPluginName(featureType);
                    string message = string.Format(Resources.BiosPasswordNeeded_FormatMessage,
                        configurationBaseline.Name);

                    MessageBox.Show(message, pluginName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // With the plugin cleared, FormClosing skips the unsaved-data prompt when
                    // Load's catch closes the form.
                    pluginUI = null;
                    throw new PolicyNotInitializedException(message);
                }
                // Visibility is restored only on this success path. The window is hidden only
                // inside the create branch above.
                this.Visible = true;
            }
        }

        /// <summary>
        /// Clears dest and then adds every entry of source. The values themselves are shared, not
        /// copied. A null source or dest throws a NullReferenceException.
        /// </summary>
        private void CopyDict(Dictionary<string, object> source, Dictionary<string, object> dest)
        {
            LogService.GetInstance().Info(string.Format("{0}", MethodBase.GetCurrentMethod().Name));
            dest.Clear();
            foreach (var v in source)
            {
                dest.Add(v.Key, v.Value);
            }
        }

        /// <summary>
        /// Equal means the same count and, for each key of dict1, a non-null value in dict2 that
        /// Equals it. A missing key and a null value both count as different, so two dictionaries
        /// that each hold {"A": null} compare unequal. Reference types without their own Equals
        /// compare by reference.
        /// </summary>
        private bool TestDictEqual(Dictionary<string, object> dict1, Dictionary<string, object> dict2)
        {
            LogService.GetInstance().Info(string.Format("{0}", MethodBase.GetCurrentMethod().Name));
            if (dict1.Count != dict2.Count)
            {
                return false;
            }
            foreach (KeyValuePair<string, object> kvp in dict1)
            {
                object o;

                dict2.TryGetValue(kvp.Key, out o);

                if (o == null || !o.Equals(kvp.Value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a shallow copy: each inner dictionary is new, but the values are shared. A
        /// mutable value changed in place still looks equal to the snapshot. A feature whose
        /// dictionary is null gets an empty copy.
        /// </summary>
        private Dictionary<FeatureType, Dictionary<string, object>> CloneDictionaryMap(IPluginInformationManager pluginInformationManager)
        {
            LogService.GetInstance().Info(string.Format("{0}", MethodBase.GetCurrentMethod().Name));
            Dictionary<FeatureType, Dictionary<string, object>> dictionaryMap
                = new Dictionary<FeatureType, Dictionary<string, object>>();

            // A null manager or a null feature list yields an empty map.
            if (pluginInformationManager != null && pluginInformationManager.SupportedFeatureList != null)
            {
                foreach (FeatureType ft in pluginInformationManager.SupportedFeatureList)
                {
                    Dictionary<string, object> pluginInformationDictionary = pluginInformationManager[ft];
                    Dictionary<string, object> clonedInformationDictionary = new Dictionary<string, object>();

                    if (pluginInformationDictionary != null)
                    {
                        CopyDict(pluginInformationDictionary, clonedInformationDictionary);
                    }

                    dictionaryMap.Add(ft, clonedInformationDictionary);
                }
            }

            return dictionaryMap;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Centres the form in the working area of its screen but never places it above or left of
        /// that area. Example: with an area X of 0, an area width of 1920 and a form width of 400,
        /// X is 760. A form 2000 wide gives -40, which Math.Max raises to 0.
        /// </summary>
        private void CenterFormToScreen()
        {
            Rectangle workingArea = Screen.FromControl(this).WorkingArea;
            this.Location = new Point()
            {
                X = Math.Max(workingArea.X, workingArea.X + (workingArea.Width - this.Width) / 2),
                Y = Math.Max(workingArea.Y, workingArea.Y + (workingArea.Height - this.Height) / 2)
            };
        }

        #endregion

        /// <summary>
        /// Orders setup so each step has what it needs: connection and feature, then baseline
        /// selection, plugin creation, policy loading, the BIOS password step, the property
        /// snapshot and finally the navigation pages. A PolicyNotInitializedException is logged and
        /// closes the form quietly. Any other exception is also shown to the user.
        /// </summary>
        private void WizardTemplate2_Load(object sender, EventArgs e)
        {
            try
            {
                LogService.GetInstance().Info(string.Format("{0}", MethodBase.GetCurrentMethod().Name));

                //Initialise SCCM to SDK Connection
                InitialiseCMConnection();

                //Policy creation in progress. The image assistant (the task sequence plugin) picks
                //no baseline; the others pick it before their plugin reads the selected baseline.
                if (featureType != FeatureType.GALRIREX && !InitialisePolicyCreation())
                {
                    throw new PolicyNotInitializedException("Policy creation failed.");
                }

                //Create instance of plugin
                pluginUI = PluginUIFactory.CreatePluginUI2(featureType, objMIKCore, editPolicy);
                if (pluginUI == null)
                {
                    throw new PolicyNotInitializedException(string.Format("Unable to create {0} user interface", featureType.ToString()));
                }

                // Task sequence plugins load their own target and return its name. An empty or
                // null name means nothing was chosen.
                if (pluginUI.IsTaskSequencePolicy)
                {
                    taskSequence = pluginUI.PluginDataManager.LoadPlugin(editPolicy);
                    if (string.IsNullOrEmpty(taskSequence))
                    {
                        throw new PolicyNotInitializedException("No Task Sequence Selected");
                    }
                    //Set form title
                    this.Text = SDKCore.MIKPlugin.GetPolicyName(featureType, taskSequence);
                }
                else if (editPolicy)
                {
                    LoadPolicy();
                }

                pluginUI.IsEditPolicy = editPolicy;

                this.wizardTemplateControl.ShowBottomPanel = pluginUI.IsBottomNavigationRequired;
                this.wizardTemplateControl.CreatePolicy = !editPolicy;

                //Check whether plugin is for task sequence or config baselines
                //If it is for config baselines launch BIOS password plugin if needed
                if (!pluginUI.IsTaskSequencePolicy)
                {
                    // A baseline plugin that skipped selection above arrives here with no baseline
                    // unless one was passed to the constructor.
                    if (configurationBaseline == null)
                    {
                        throw new PolicyNotInitializedException("No Configuration Baseline Selected");
                    }
                    LaunchBaselinePasswordWorkflow();
                }

                // Taken after loading and the BIOS password step, so properties read from the
                // saved policy or inherited status count as saved and do not trigger the close
                // prompt.
                lastSavedPropertiesDictionaryMap = this.CloneDictionaryMap(pluginUI.PluginDataManager);
                wizardTemplateControl.PolicyName = pluginUI.PluginTitle;
                wizardTemplateControl.PolicyIcon = pluginUI.PluginImage;
                wizardTemplateControl.RevokeSupported = pluginUI.IsRevokeSupported;
                wizardTemplateControl.Unmange = pluginUI.IsRevoked;

                NavigationController2 navigationOb = pluginUI.NavigationController;
                if (navigationOb == null)
                {
                    throw new PolicyNotInitializedException(string.Format("Plugin implementation does not have a valid navigation object"));
                }
                //Add summary node to navigation.
                if (!pluginUI.IsTaskSequencePolicy)
                {
                    navigationOb.Nodes.Add(this.summaryNode);
                }

                //Add start page if did not if added.
                startNode = navigationOb.Nodes[0];
                // A start page is built only when the plugin describes one and has left the first
                // page slot empty. Its start button moves on to the next node.
                if (pluginUI.StartPageInfo != null && navigationOb.PageControls[0] == null)
                {
                    StartPage2 startPage = new StartPage2();
                    PageHeaderInfo header = new PageHeaderInfo(null, "", "");
                    header.Title = pluginUI.StartPageInfo.Title;
                    header.Info = pluginUI.StartPageInfo.Info;
                    header.ImageSource = pluginUI.StartPageInfo.HeaderImageSource;

                    startPage.PageHeader = header;
                    startPage.StartPolicyHandler += new StartPage2.StartPolicyDelegate(StartPageControl_StartPolicHandler);
                    startNode.PageControl = startPage;
                    navigationOb.PageControls[0] = startPage;
                }

                (deployNode.PageControl as PolicySaveCompletionWindow).HideDeployButton = this.launchedFromSCCM;
                (deployNode.PageControl as PolicySaveCompletionWindow).DeployPolicy += new PolicySaveCompletionWindow.DeployDelegate(WizardTemplate2_DeployPolicy);
                //Deploy node
                navigationOb.Nodes.Add(this.deployNode);

                //Set wizard properties 
                wizardTemplateControl.PolicyUI = pluginUI;
                wizardTemplateControl.NavigationController = navigationOb;

                if (!pluginUI.IsTaskSequencePolicy)
                {
                    if (editPolicy)
                    {
                        // Editing opens directly on the summary page.
                        navigationOb.SelectedNode = this.summaryNode;
                        wizardTemplateControl.PolicyState = PolicyState.Updating;
                    }
                    else
                    {
                        navigationOb.SelectedNode = startNode;
                        wizardTemplateControl.PolicyState = PolicyState.Creating;
                    }
                }
                else
                {
                    if (editPolicy)
                    {
                        // Task sequence plugins supply their own summary as the fourth child of
                        // the start node. This index depends on that layout, and that page must be
                        // a PluginSummaryView.
                        NavigationNode2 summaryObj = startNode.Children[3];
                        (summaryObj.PageControl as PluginSummaryView).SummaryDataList = pluginUI.SummaryPageData;
                        navigationOb.SelectedNode = summaryObj;
                    }
                    else
                    {
                        navigationOb.SelectedNode = startNode;
                    }
                    // The last node is the deploy node added just above.
                    navigationOb.Nodes.Last().Exclude = true;
                }
                // Both the plugin and the control can request closing. Either request only closes
                // the form, which still runs the unsaved-data check in FormClosing.
                pluginUI.ClosePolicy += WizardTemplateControl_ClosePolicy;

                wizardTemplateControl.SavePolicy += new WizardTemplateControl.SavePolicyHandler(WizardTemplateControl_SavePolicy);
                wizardTemplateControl.ClosePolicy += new WizardTemplateControl.ClosePolicyWindowHandler(WizardTemplateControl_ClosePolicy);

            }
            catch (PolicyNotInitializedException policyInitFail)
            {
                LogService.GetInstance().Error(policyInitFail.Message);
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                LogService.GetInstance().Error(ex.Message);
                Close();
            }
        }

        /// <summary>
        /// Raised from the completion page after a successful save. It deploys through the plugin
        /// data manager and then closes the form; the snapshot matches the saved properties at that
        /// point, so the close prompt appears only if properties changed since the save.
        /// </summary>
        private void WizardTemplate2_DeployPolicy()
        {
            pluginUI.PluginDataManager.DeployPlugin();
            this.Close();
        }

        private void WizardTemplateControl_ClosePolicy()
        {
            this.Close();

        }

        /// <summary>
        /// This is an async void event handler, so an exception thrown after an await is not caught
        /// by the caller; a failing plugin save is caught here and reported as a failed save. The
        /// control is disabled while the save runs so the user cannot start a second save
        /// or edit the properties being saved.
        /// </summary>
        private async void WizardTemplateControl_SavePolicy()
        {
            // Plugins that implement the navigation notifier can veto the save. A veto with an
            // empty message is silent.
            ITabPageNavigationNotifier navigationMonitor = pluginUI as ITabPageNavigationNotifier;
            string errMsg;
            if (navigationMonitor != null && !navigationMonitor.PreSavePolicyCheck(out errMsg))
            {
                if (!string.IsNullOrEmpty(errMsg))
                {
                    MessageBox.Show(errMsg, pluginUI.PluginTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }

            // Task sequence policies keep their policy state, and only the status panel is shown
            // for them.
            if (!pluginUI.IsTaskSequencePolicy)
            {
                if (editPolicy)
                {
                    this.wizardTemplateControl.PolicyState = PolicyState.Updating;
                    this.wizardTemplateControl.StatusPanel.Prompt = Resources.UpdatingPolicy;
                }
                else
                {
                    this.wizardTemplateControl.PolicyState = PolicyState.Saving;
                    this.wizardTemplateControl.StatusPanel.Prompt = Resources.SavingPolicy;
                }
            }
            this.wizardTemplateControl.StatusPanel.Visibility = System.Windows.Visibility.Visible;
            this.wizardTemplateControl.StatusPanel.Animate = true;
            // Disabling the control stops a second save or any edits while the worker runs. Both
            // the failure path and the success path enable it again.
            this.wizardTemplateControl.IsEnabled = false;

            // Copied on the UI thread before the worker starts, so the save reads a fixed snapshot
            // while the live dictionaries stay with the UI.
            Dictionary<FeatureType, Dictionary<string, object>> dictMap = this.CloneDictionaryMap(pluginUI.PluginDataManager);

            SavePolicyResult savePolicyResult = null;
            try
            {
                if (pluginUI.IsTaskSequencePolicy)
                {
                    // The await resumes on the form's UI thread, so the control updates below run
                    // on that thread.
                    savePolicyResult = await Task.Run(() => { return this.SavePolicy(objMIKCore, this.taskSequence, dictMap, editPolicy); });
                }
                else
                {
                    savePolicyResult = await Task.Run(() => { return this.SavePolicy(objMIKCore, this.configurationBaseline, dictMap, editPolicy); });
                }
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex.Message);
                // An exception becomes an ordinary failed result with an empty failed list, so it
                // is reported through the same path.
                savePolicyResult = new SavePolicyResult();
                savePolicyResult.Success = false;
                savePolicyResult.FailedPolicies = new List<string>();
            }

            // FailedPolicies is set from an out parameter of the plugin save. A failed save is
            // detected from Success or from a non-empty failed list.
            if (!savePolicyResult.Success || (savePolicyResult.FailedPolicies != null && savePolicyResult.FailedPolicies.Count > 0))
            {
                this.wizardTemplateControl.StatusPanel.Animate = false;
                this.wizardTemplateControl.StatusPanel.Prompt = Resources.UnableToSavePolicy;
                //Only show detailed failed policy list if we are trying to save more than one policy.
                if (dictMap.Count > 1 && savePolicyResult.FailedPolicies != null)
                {
                    StringBuilder failureDetails = new StringBuilder();
                    failureDetails.Append(Resources.FailedPolicies);
                    foreach (string failedPolicy in savePolicyResult.FailedPolicies)
                    {
                        failureDetails.Append("\n");
                        failureDetails.Append(failedPolicy);
                    }
                    this.wizardTemplateControl.StatusPanel.Details = failureDetails.ToString();
                }
                this.wizardTemplateControl.IsEnabled = true;

                return;
            }


            //Save succeeded, copy plugin information to last saved dictionary map.
            foreach (FeatureType ft in pluginUI.SupportedFeatureList)
            {
                // Uses the indexer, so every feature in the plugin's list must have had an entry
                // when the snapshot was taken in Load. The live plugin dictionaries are copied
                // here, not dictMap.
                Dictionary<string, object> lastInformationDictionary = this.lastSavedPropertiesDictionaryMap[ft];
                Dictionary<string, object> pluginInformationDictionary = pluginUI.PluginDataManager[ft];

                if (pluginInformationDictionary != null)
                {
                    CopyDict(pluginInformationDictionary, lastInformationDictionary);
                }
            }

            // Later saves from this window update the policy that now exists.
            editPolicy = true;
            this.wizardTemplateControl.IsEnabled = true;
            // Moves to the hidden deploy page, whose completion window offers deployment.
            this.wizardTemplateControl.NavigationController.SelectedNode = this.deployNode;
            this.wizardTemplateControl.StatusPanel.Visibility = System.Windows.Visibility.Hidden;
            this.wizardTemplateControl.StatusPanel.Prompt = "";
            this.wizardTemplateControl.StatusPanel.Details = "";
            this.wizardTemplateControl.StatusPanel.Animate = false;
            if (!pluginUI.IsTaskSequencePolicy)
            {
                this.wizardTemplateControl.PolicyState = PolicyState.Deploying;
            }
        }

        /// <summary>
        /// Start page button handler that moves to the node after the current one.
        /// </summary>
        private void StartPageControl_StartPolicHandler()
        {
            NavigationNode2 nextNode = wizardTemplateControl.NavigationController.GetNextNode();
            wizardTemplateControl.NavigationController.SelectedNode = nextNode;
        }

        /// <summary>
        /// Runs on a worker thread and reaches pluginUI from there. It returns the plugin's success
        /// flag together with the names the plugin reports as failed.
        /// </summary>
        private SavePolicyResult SavePolicy(MIKCore mikCore, object baselineConfigurationItem, Dictionary<FeatureType, Dictionary<string, object>> dictionaryMap, bool policyEditFlag)
        {
            SavePolicyResult savePolicyResult = new SavePolicyResult();
            List<string> failedPolicies;
            savePolicyResult.Success = pluginUI.PluginDataManager.SavePolicy(mikCore, baselineConfigurationItem, dictionaryMap, out failedPolicies, policyEditFlag);
            savePolicyResult.FailedPolicies = failedPolicies;

            return savePolicyResult;
        }

        #region Form Event Handler

        /// <summary>
        /// Compares the last saved properties with the plugin's live ones, feature by feature,
        /// using the plugin's own comparer when it supplies one. At the first difference the user
        /// chooses: OK closes without saving, Cancel keeps the form open. Either way, no further
        /// features are checked. ResetBeamManager is called after the check whenever a plugin
        /// exists.
        /// </summary>
        private void WizardTemplate2_FormClosing(object sender, FormClosingEventArgs e)
        {
            //UI Properties changed after last saved if UI is still in view and saved properties dictionary exists.             
            if (lastSavedPropertiesDictionaryMap != null && pluginUI != null)
            {
                foreach (KeyValuePair<FeatureType, Dictionary<string, object>> keyAndValue in lastSavedPropertiesDictionaryMap)
                {
                    FeatureType ft = keyAndValue.Key;
                    Dictionary<string, object> lastSavedPropertiesDictionary = keyAndValue.Value;
                    // A feature with no live dictionary is not compared.
                    Dictionary<string, object> pluginPropertiesDictionary = pluginUI.PluginDataManager[ft];

                    if (pluginPropertiesDictionary != null)
                    {
                        bool testDictResult = false;
                        if (pluginUI.DictionaryComparer != null)
                            testDictResult = pluginUI.DictionaryComparer(lastSavedPropertiesDictionary, pluginPropertiesDictionary);
                        else
                            testDictResult = TestDictEqual(lastSavedPropertiesDictionary, pluginPropertiesDictionary);

                        if (!testDictResult)
                        {
                            if (MessageBox.Show(Resources.UnsavedDataAlert,
                                Resources.UnsavedData,
                                MessageBoxButtons.OKCancel,
                                MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.OK)
                            {
                                break;
                            }
                            else
                            {
                                e.Cancel = true;
                                break;
                            }
                        }
                    }
                }
                objMIKCore.ResetBeamManager();
            }
        }

        /// <summary>
        /// Recentres after every size change, including AutoSize growth once the WPF content is
        /// laid out. Errors are only logged.
        /// </summary>
        private void WizardTemplate2_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                CenterFormToScreen();
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Releases the designer container when present, then lets the base dialog dispose itself
        /// and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hosts the WPF wizard control in an ElementHost that fills the form. The form grows and
        /// shrinks with its content, starting from a client size of 379 by 321. Load, FormClosing
        /// and SizeChanged are connected here.
        /// </summary>
        private void InitializeComponent()
        {
            this.wizardControlHost = new ElementHost();
            this.wizardTemplateControl = new WizardTemplateControl();
            this.SuspendLayout();
            // 
            // wizardControlHost
            // 
            this.wizardControlHost.AutoSize = true;
            this.wizardControlHost.Dock = DockStyle.Fill;
            this.wizardControlHost.Location = new Point(0, 0);
            this.wizardControlHost.Margin = new Padding(4);
            this.wizardControlHost.Name = "wizardControlHost";
            this.wizardControlHost.Size = new Size(379, 321);
            this.wizardControlHost.TabIndex = 0;
            this.wizardControlHost.Child = this.wizardTemplateControl;
            // 
            // WizardTemplate2
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new Size(379, 321);
            this.Controls.Add(this.wizardControlHost);
            this.Margin = new Padding(4);
            this.Name = "WizardTemplate2";
            this.FormClosing += new FormClosingEventHandler(this.WizardTemplate2_FormClosing);
            this.Load += new EventHandler(this.WizardTemplate2_Load);
            this.SizeChanged += new EventHandler(this.WizardTemplate2_SizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
