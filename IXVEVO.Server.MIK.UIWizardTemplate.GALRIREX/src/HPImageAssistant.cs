/*
 * Defines a wizard tab that gathers image-assistant task-sequence settings across several pages
 * and saves them as a policy. The constructor seeds a default settings dictionary into a
 * TSCommonInformationManager, builds a navigation tree of page controls, and wires their events.
 * Page events move the user between nodes by looking them up by title. The summary rows are
 * rebuilt from the stored settings and from the baseline page's recommendation list. Saving copies
 * the manager's dictionaries into dictMap, runs SavePolicy on a BackgroundWorker, and passes the
 * outcome through failedPolicies and galrirexSaveFlag to the completion handler, which updates the
 * status panel and may jump to the Deployment Policy page.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// Wizard tab for a IXVEVO Image Assistant task-sequence policy. It builds the page tree,
    /// keeps the user's choices in pluginInfoManager under FeatureType.HPImageAssistant, and saves
    /// the policy on a BackgroundWorker so the UI stays responsive.
    /// </summary>
    class HPImageAssistant : TabbedPluginUIBase2, ISummaryViewEditHandler
    {
        /// <summary>
        /// Page controls are created once in InitializeNavigationController and wired in
        /// assignButtonEvents; later methods read them directly, as BDCSummary does with BdcPage's
        /// recommendation list.
        /// </summary>
        private GALRIREXStartPage galrirexStartPage;
        private AutomateDriverUpdateUserControl AduPage;
        private BaselineDriverUserControl BdcPage;
        private UserAccountControl uacPage;
        private WPFUserControls.PluginSummaryView summaryView;
        private DeploymentPage galrirexDeployView;
        private GALRIREXExistingTaskSequence existingTSPage;

        private MIKCore mikCore;
        /// <summary>
        /// Filled through the out parameter of SavePolicy; a non-empty list after a save marks that
        /// save as failed.
        /// </summary>
        private List<string> failedPolicies;
        /// <summary>
        /// Copy of the manager's dictionaries taken just before a save, so the worker thread saves
        /// this copy rather than the live dictionaries the pages keep editing.
        /// </summary>
        private Dictionary<FeatureType, Dictionary<string, object>> dictMap;
        /// <summary>
        /// Zero means the last save finished with no failed policies. Each failed save adds one,
        /// and cancellation sets it to 1, so any non-zero value makes the completion handler report
        /// failure.
        /// </summary>
        private int galrirexSaveFlag;
        /// <summary>
        /// Created first in the constructor because assignButtonEvents, reached through
        /// InitializeNavigationController, subscribes to its events and would throw a
        /// NullReferenceException on a null worker.
        /// </summary>
        private BackgroundWorker worker;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public HPImageAssistant()
        {
            worker = new BackgroundWorker();
            // Must be set before InitializeDefaultDictionary runs, because that method calls
            // mikCore.GetLogonName for the default user account.
            mikCore = MIKCore.GetInstance(null);
            IsBottomNavigationRequired = false;
            IsTaskSequencePolicy = true;
            
            //Initialize the navigation controller for the tab
            InitializeNavigationController();

            //Initialize default dictionary
            Dictionary<string, object> defaultPluginDictionary;
            // Builds the starting values that the summary shows before any page is edited.
            InitializeDefaultDictionary(out defaultPluginDictionary);

            //Initialize failed policies to empty list
            failedPolicies = new List<string>();

            //Initialize final dictionary map which has all the latest user data
            dictMap = new Dictionary<FeatureType, Dictionary<string, object>>();
            // The manager starts with a single feature entry, FeatureType.HPImageAssistant, which
            // every summary method later reads by that key.
            Dictionary<FeatureType, Dictionary<string, object>> tsInfoDic = new Dictionary<FeatureType, Dictionary<string, object>>()
            {
                {FeatureType.HPImageAssistant, defaultPluginDictionary}
            };

            //Initializing the common info manager
            pluginInfoManager = new TSCommonInformationManager(tsInfoDic);
            pluginInfoManager.FeatureDictionaryChanged += new DictionaryChangedHndler(FeatureDictionaryChanged);
            PopulateUIFromPluginDictionary(pluginInfoManager);
            // summaryView is created inside InitializeNavigationController, so this assignment has
            // to come after it. Reading SummaryPageData here fills the summary from the defaults.
            summaryView.SummaryDataList = this.SummaryPageData;
        }

        /// <summary>
        /// Initializes the default dictionary for the GALRIREX TS tab
        /// </summary>
        void InitializeDefaultDictionary(out Dictionary<string, object> defaultPluginDictionary)
        {
            defaultPluginDictionary = new Dictionary<string, object>();

            //Define default values for Automated Driver Management
            IXVEVO.Server.MIK.SDKCore.Categories categories = new IXVEVO.Server.MIK.SDKCore.Categories { BIOS = "Enabled", Firmware = "Enabled", Software = "Enabled", Driver = "Enabled" };
            IXVEVO.Server.MIK.SDKCore.SoftpaqType softpaqType = new IXVEVO.Server.MIK.SDKCore.SoftpaqType { Critical = "Enabled", Recommend = "Enabled", Routine = "Disabled" };
            IXVEVO.Server.MIK.SDKCore.Actions action = new IXVEVO.Server.MIK.SDKCore.Actions { UpdatesOnlyInstalled = "Enabled", UpdateExistingMachine = "Disabled" };
            IXVEVO.Server.MIK.SDKCore.Compliance compilance = new IXVEVO.Server.MIK.SDKCore.Compliance { Measure = "Enabled"};
            // Routine SoftPaqs and updating existing machines start Disabled and the other eight
            // switches start Enabled. The object is stored under DriverManagementJson, the key
            // that SummaryDataDictionary and ADMSummary read back and convert to
            // AutomatedDriverManagementSetting.
            IXVEVO.Server.MIK.SDKCore.AutomatedDriverManagementSetting admSetting = new IXVEVO.Server.MIK.SDKCore.AutomatedDriverManagementSetting { Categories = categories, SoftpaqType = softpaqType, Action = action, Compliance = compilance };

            //Populating default values for Automated Driver Management
            defaultPluginDictionary.Add("DriverManagementJson", admSetting);

            //Populating default values for Baseline Driver Configuration
            defaultPluginDictionary.Add("SystemID", "");
            defaultPluginDictionary.Add("RecommendationListPath", "");
            // The machine list starts empty rather than null, so code that walks SelectedMachines
            // finds zero items on a fresh policy.
            defaultPluginDictionary.Add("BaselineDriverConfiguration", new IXVEVO.Server.MIK.SDKCore.Plugins.BaselineDriverManagementSetting { SelectedMachines = new List<IXVEVO.Server.MIK.SDKCore.Plugins.MachineDetails>() });

            //Populating default values for Windows User Account
            var useraccount = mikCore.GetLogonName();
            // The summary adds its Windows User Account row only when this value is non-empty, so
            // a non-empty logon name here gives that row from the start.
            defaultPluginDictionary.Add("UserAccount", useraccount);
            // An empty password makes the summary show the UACResetSummary text. Any other value,
            // including null, shows UACSetSummary.
            defaultPluginDictionary.Add("UserPassword", "");

        }

        /// <summary>
        /// Initializes the navigation controller of the tab
        /// </summary>
        void InitializeNavigationController()
        {
            // The navigation handlers find nodes with GetNodeFromTitle, so the Title strings set
            // below must match those lookups exactly. Renaming a title without updating its lookup
            // leaves that navigation step unable to find its node.
            navController = new NavigationController2();
            
            NavigationNode2 navNode2Root = new NavigationNode2() { Parent = null, Children = new System.Collections.ObjectModel.ObservableCollection<NavigationNode2>() };
            navNode2Root.Title = "IXVEVO Image Assistant";
            navNode2Root.Icon = Resources.SureStart;

            galrirexStartPage = new GALRIREXStartPage();
            // The start page node serves as the tree's root. It has no parent, and each page node
            // below names it as Parent.
            NavigationNode2 node2Start = new NavigationNode2() { Parent = null, Children = new System.Collections.ObjectModel.ObservableCollection<NavigationNode2>(), PageControl = galrirexStartPage };
            node2Start.Title = "IXVEVO Image Assistant";
            node2Start.Icon = Resources.galrirex_logo;
            NavigationNode2 GALRIREXNode = node2Start;
            
            AduPage = new AutomateDriverUpdateUserControl();
            // Leaf pages have Children set to null, since nothing is ever added under them.
            NavigationNode2 GALRIREXAdu = new NavigationNode2 { Children = null, Parent = GALRIREXNode };
            GALRIREXAdu.Title = "Automate Updates Management";
            GALRIREXAdu.PageControl = AduPage;
            GALRIREXAdu.Icon = Resources.automate_updates_management;
            
            BdcPage = new BaselineDriverUserControl();
            NavigationNode2 GALRIREXBdc = new NavigationNode2 { Children = null, Parent = GALRIREXNode };
            GALRIREXBdc.Title = "Set Standard Configuration";
            GALRIREXBdc.PageControl = BdcPage;
            GALRIREXBdc.Icon = Resources.set_standard_configuration;

            uacPage = new UserAccountControl();
            NavigationNode2 GALRIREXUac2 = new NavigationNode2 { Children = null, Parent = GALRIREXNode };
            GALRIREXUac2.Title = "Windows User Account";
            GALRIREXUac2.PageControl = uacPage;
            GALRIREXUac2.Icon = Resources.EventsAndRecovery;
            
            summaryView = new WPFUserControls.PluginSummaryView();
            summaryView.ShowNavigationButtons = true;
            summaryView.ShowNextPage = true;
            summaryView.SaveButtonEnabled = true;
            NavigationNode2 GALRIREXSummary = new NavigationNode2() { Parent = GALRIREXNode, Children = null, Icon = Resources.Summary };
            GALRIREXSummary.Title = "Summary";
            GALRIREXSummary.PageControl = summaryView;
            
            galrirexDeployView = new DeploymentPage();
            galrirexDeployView.buttonCancel.IsEnabled = true;
            NavigationNode2 GALRIREXDeploy = new NavigationNode2() { Parent = GALRIREXNode, Children = null, Icon = Resources.Summary };
            GALRIREXDeploy.Title = "Deployment Policy";
            GALRIREXDeploy.PageControl = galrirexDeployView;

            existingTSPage = new GALRIREXExistingTaskSequence();
            NavigationNode2 ExistingTSPage = new NavigationNode2() { Parent = GALRIREXNode, Children = null, Icon = Resources.existing_task_sequence, PageControl = existingTSPage };
            ExistingTSPage.Title = "Existing Task Sequences";
            
            // The order of these Add calls sets the order of the children in the root's
            // collection.
            GALRIREXNode.Children.Add(GALRIREXAdu);
            GALRIREXNode.Children.Add(GALRIREXBdc);
            GALRIREXNode.Children.Add(GALRIREXUac2);
            GALRIREXNode.Children.Add(GALRIREXSummary);
            GALRIREXNode.Children.Add(GALRIREXDeploy);
            GALRIREXNode.Children.Add(ExistingTSPage);

            // Only the start node goes into navController.Nodes; the other pages are reached
            // through its Children.
            navController.Nodes.Add(GALRIREXNode);
            // Wiring has to happen after every page control above exists, because
            // assignButtonEvents subscribes to events on each of them.
            assignButtonEvents();
        }

        #region ISummaryViewEditHandler implementation
        /// <summary>
        /// Maps a summary row's SettingID back to the page that owns it. A numeric ID from 0 to 11,
        /// such as "5", gives Automate Updates Management. Any other number, such as "14", gives
        /// Set Standard Configuration. A non-numeric ID such as "abc" gives an empty string.
        /// </summary>
        string ISummaryViewEditHandler.GetTabPageTitleFromSettingID(string settingID)
        {
            int settingNumber = -1;
            if (int.TryParse(settingID, out settingNumber))
            {
                // SummaryPageData numbers rows from 1 in the order they are added, and ADMSummary
                // adds first, so the update-management rows carry IDs 1 to 10.
                if (settingNumber >= 0 && settingNumber <= 11)
                {
                    return "Automate Updates Management";
                }
                
                return "Set Standard Configuration";
            }
            else
            {
                return "";
            }
        }
        #endregion

        #region PluginUIBase2 Properties and Methods
        /// <summary>
        /// Property to make the BIOS password required
        /// </summary>
        public override bool BiosPasswordRequired
        {
            get
            {
                // A policy of this type never asks for a BIOS password.
                return false;
            }
        }
        public override System.Drawing.Image PluginImage
        {
            get { return Resources.galrirex_logo; }
        }

        /// <summary>
        /// Override for PluginTitle
        /// </summary>
        public override string PluginTitle
        {
            get { return "IXVEVO Image Assistant"; }
        }
        /// <summary>
        /// Override for the Startup Info
        /// </summary>
        public override PluginStartupPageInfo StartPageInfo
        {
            get
            {
                // Each read builds a new PluginStartupPageInfo and a new BitmapImage from a pack
                // URI that points into another assembly's resources.
                return new PluginStartupPageInfo()
                {
                    NavigationNodeName = "IXVEVO Image Assistant",
                    Title = Resources.GALRIREX_Title,
                    Info = Resources.GALRIREX_Info,
                    HeaderImage = IXVEVO.Server.MIK.UI.Properties.Resources.sure_start_icon1,
                    HeaderImageSource = new BitmapImage(new Uri("pack://application:,,,/IXVEVO.Server.MIK.UIWizardTemplate.SureStart;component/Images/SureStartPolicyIcon.png", UriKind.RelativeOrAbsolute))
                };
            }
        }

        /// <summary>
        /// Preparing data for summary page
        /// </summary>
        public override Dictionary<string, object> SummaryDataDictionary
        {
            get
            {
                // Called before reading so the dictionary holds the pages' current values rather
                // than what it held when the tab opened.
                PopulatePluginDictionaryFromUI();
                Dictionary<string, object> summaryDict = new Dictionary<string, object>();
                Dictionary<string, dynamic> dataDictionary = pluginInfoManager[FeatureType.HPImageAssistant];
                // The dictionary value is dynamic, so it is converted to
                // AutomatedDriverManagementSetting at run time. A stored object of any other type
                // would throw here.
                IXVEVO.Server.MIK.SDKCore.AutomatedDriverManagementSetting adm = dataDictionary["DriverManagementJson"];

                //Adding entries to summary dictionary
                summaryDict.Add("BIOS", adm.Categories.BIOS);
                summaryDict.Add("Firmware", adm.Categories.Firmware);
                summaryDict.Add("Software", adm.Categories.Software);
                summaryDict.Add("Driver", adm.Categories.Driver);
                summaryDict.Add("Critical", adm.SoftpaqType.Critical);
                summaryDict.Add("Recommended", adm.SoftpaqType.Recommend);
                summaryDict.Add("Routine", adm.SoftpaqType.Routine);
                summaryDict.Add("Update Only Installed", adm.Action.UpdatesOnlyInstalled);
                summaryDict.Add("Update existing machines", adm.Action.UpdateExistingMachine);
                summaryDict.Add("Measure", adm.Compliance.Measure);

                // Keys are fixed and distinct, so none of the Add calls above can throw for a
                // duplicate key.
                return summaryDict;
            }
        }

        /// <summary>
        /// Preparing data for the summary page.
        /// </summary>
        public override List<WPFUserControls.PluginSummaryData> SummaryPageData
        {
            get
            {
                //To refresh data manager with the lastest configured data.
                PopulatePluginDictionaryFromUI();

                // Rows must be added in this order: the update-management rows take IDs 1 to 10 on
                // the empty list, the baseline rows follow, and the user account row comes last
                // with ID equal to the count plus one.
                List<WPFUserControls.PluginSummaryData> summaryData = new List<WPFUserControls.PluginSummaryData>();
                ADMSummary(summaryData);
                BDCSummary(summaryData);

                //Populate summary for GALRIREX - UAC
                string useraccount = (string)pluginInfoManager[FeatureType.HPImageAssistant]["UserAccount"];
                string password = (string)pluginInfoManager[FeatureType.HPImageAssistant]["UserPassword"];

                if (!string.IsNullOrEmpty(useraccount))
                {
                    // Example: with account "user1" and an empty password, after 10 update rows
                    // and 3 recommendation rows, this row gets ID "14" and shows the
                    // UACResetSummary text.
                    summaryData.Add(new WPFUserControls.PluginSummaryData
                    {
                        SettingID = (summaryData.Count + 1).ToString(),
                        SettingGroupName = "Windows User Account",
                        SettingName = useraccount,
                        SettingValue = password == string.Empty ? Resources.UACResetSummary : Resources.UACSetSummary
                    });
                }
                return summaryData;
            }
        }

        /// <summary>
        /// Appends one row for each of the ten update-management switches. Each ID is the list
        /// count plus one at that moment, so the IDs follow on from whatever is already in the
        /// list.
        /// </summary>
        void ADMSummary(List<WPFUserControls.PluginSummaryData> summaryData)
        {
            Dictionary<string, dynamic> dataDictionary = pluginInfoManager[FeatureType.HPImageAssistant];
            IXVEVO.Server.MIK.SDKCore.AutomatedDriverManagementSetting adm = dataDictionary["DriverManagementJson"];
            
            summaryData.Add(new WPFUserControls.PluginSummaryData
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = "Automate Updates Management",
                SettingName = "BIOS",
                SettingValue = adm.Categories.BIOS
            });
            summaryData.Add(new WPFUserControls.PluginSummaryData
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = "Automate Updates Management",
                SettingName = "Firmware",
                SettingValue = adm.Categories.Firmware
            });
            summaryData.Add(new WPFUserControls.PluginSummaryData
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = "Automate Updates Management",
                SettingName = "Software",
                SettingValue = adm.Categories.Software
            });
            summaryData.Add(new WPFUserControls.PluginSummaryData
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = "Automate Updates Management",
                SettingName = "Driver",
                SettingValue = adm.Categories.Driver
            });
            summaryData.Add(new WPFUserControls.PluginSummaryData
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = "Automate Updates Management",
                SettingName = "Critical",
                SettingValue = adm.SoftpaqType.Critical
            });
            summaryData.Add(new WPFUserControls.PluginSummaryData
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = "Automate Updates Management",
                SettingName = "Recommended",
                SettingValue = adm.SoftpaqType.Recommend
            });
            summaryData.Add(new WPFUserControls.PluginSummaryData
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = "Automate Updates Management",
                SettingName = "Routine",
                SettingValue = adm.SoftpaqType.Routine
            });
            summaryData.Add(new WPFUserControls.PluginSummaryData
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = "Automate Updates Management",
                SettingName = "Update Only Installed",
                SettingValue = adm.Action.UpdatesOnlyInstalled
            });
            summaryData.Add(new WPFUserControls.PluginSummaryData
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = "Automate Updates Management",
                SettingName = "Update existing machines",
                SettingValue = adm.Action.UpdateExistingMachine
            });
            summaryData.Add(new WPFUserControls.PluginSummaryData
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = "Automate Updates Management",
                SettingName = "Measure",
                SettingValue = adm.Compliance.Measure
            });
        }

        /// <summary>
        /// Reads the baseline page's recommendation list directly rather than the stored settings,
        /// so these rows show what the list holds right now. A null ItemsSource adds no rows.
        /// </summary>
        void BDCSummary(List<WPFUserControls.PluginSummaryData> summaryData)
        {
            // populate summary for  Driver Config
            if (BdcPage.lvRecommendations.ItemsSource != null)
            {
                // Every item is cast to Recommendation by the foreach, so an item of any other
                // type throws InvalidCastException.
                foreach (Recommendation recommendation in BdcPage.lvRecommendations.ItemsSource)
                {
                    // Any value other than true, including an unchecked item, shows as Disabled,
                    // so each recommendation yields exactly one row.
                    if (recommendation.IsChecked == true)
                    {
                        summaryData.Add(new WPFUserControls.PluginSummaryData
                        {
                            SettingID = (summaryData.Count + 1).ToString(),
                            SettingGroupName = "Set Standard Configuration",
                            SettingName = recommendation.Component,
                            SettingValue = "Enabled"
                        });
                    }
                    else
                    {
                        summaryData.Add(new WPFUserControls.PluginSummaryData
                        {
                            SettingID = (summaryData.Count + 1).ToString(),
                            SettingGroupName = "Set Standard Configuration",
                            SettingName = recommendation.Component,
                            SettingValue = "Disabled"
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new map with one new dictionary for each supported feature and returns it. It
        /// does not touch the dictMap field; the caller assigns the result.
        /// </summary>
        Dictionary<FeatureType, Dictionary<string, object>> CloneDictionaryMap(IPluginInformationManager pluginInformationManager)
        {
            // Logs the method name, obtained by reflection, for tracing.
            LogService.GetInstance().Info(string.Format("{0}", MethodInfo.GetCurrentMethod().Name));

            Dictionary<FeatureType, Dictionary<string, object>> dictMap = new Dictionary<FeatureType, Dictionary<string, object>>();
            // A null manager or a null feature list gives an empty map instead of throwing.
            if (pluginInformationManager != null && pluginInformationManager.SupportedFeatureList != null)
            {
                foreach (FeatureType featureType in pluginInformationManager.SupportedFeatureList)
                {
                    Dictionary<string, object> sourceDictionary = pluginInformationManager[featureType];
                    Dictionary<string, object> destDictionary = new Dictionary<string, object>();
                    CopyDict(sourceDictionary, destDictionary);
                    dictMap.Add(featureType, destDictionary);
                }
            }
            return dictMap;
        }

        /// <summary>
        /// Makes dest hold the same keys as source. The dictionary itself is new, but each value is
        /// the same object reference, so a setting object changed in place is still shared with the
        /// source.
        /// </summary>
        void CopyDict(Dictionary<string, object> source, Dictionary<string, object> dest)
        {
            LogService.GetInstance().Info(string.Format("{0}", MethodInfo.GetCurrentMethod().Name));

            // Clearing first removes keys from an earlier fill, so dest ends with exactly the
            // source's keys and the Add calls below cannot hit a duplicate.
            dest.Clear();
            foreach (var sourceKeyValuePair in source)
            {
                dest.Add(sourceKeyValuePair.Key, sourceKeyValuePair.Value);
            }
        }
        #endregion

        #region NavigationRelated
        private void assignButtonEvents()
        {
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(Worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            // Needed so that CancelAsync in cancelTabPage and gotoDeploymentPage does not throw
            // InvalidOperationException.
            worker.WorkerSupportsCancellation = true;

            // The start page's two links jump straight to the update-management page or the
            // standard-configuration page.
            galrirexStartPage.AutomatedDriverManagementPolicy += new GALRIREXStartPage.OpenAutomatedDriverManagementControl(automatedDriverManagementPolicy);
            galrirexStartPage.BaselineConfigurationPolicy += new GALRIREXStartPage.OpenBaselineDriverConfigurationControl(baselineConfigurationPolicy);

            //assigning events to UAC user control
            uacPage.OpenSummaryPage += new UserAccountControl.GotoSummaryNode(gotoSummaryPage);

            //assigning events to ADU user control
            AduPage.AutomatedDriverManagementSavePolicy += new AutomateDriverUpdateUserControl.SaveAUMControl(saveAutomatedDriverManagement);
            // Cancel on the update, baseline, summary and deployment pages all go to
            // cancelTabPage, which asks the worker to stop and then closes the policy.
            AduPage.AutomatedDriverManagementCancelPolicy += new AutomateDriverUpdateUserControl.CancelAUMControl(cancelTabPage);

            //assigning events to BDC user control
            BdcPage.BaselineDriverManagementCancelPolicy += new BaselineDriverUserControl.CancelBDMControl(cancelTabPage);
            // Save on both the update page and the baseline page goes to the same handler, which
            // moves on to the Windows User Account page.
            BdcPage.BaselineDriverManagementSavePolicy += new BaselineDriverUserControl.SaveBDMControl(saveAutomatedDriverManagement);

            //assigning events to Summary usercontrol
            summaryView.PluginSummaryCancel += new WPFUserControls.PluginSummaryView.SummaryPageCancel(cancelTabPage);
            // Save on the summary starts the asynchronous save, whereas Deploy below only moves to
            // the Deployment Policy node.
            summaryView.PluginSummarySave += new WPFUserControls.PluginSummaryView.SummaryPageSave(gotoDeploymentPage);
            summaryView.PluginSummaryDeploy += new WPFUserControls.PluginSummaryView.SummaryPageDeploy(gotoGALRIREXDeployPage);

            //assigning event for cancel button in deployment usercontrol
            galrirexDeployView.CloseDeploymentTab += new DeploymentPage.CloseDeployTab(cancelTabPage);
            galrirexDeployView.buttonCancel.IsEnabled = true;
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that called RunWorkerAsync, so it can update
        /// summaryView directly.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Stops the animation and turns Save back on, whatever the result, so the user can try
            // again.
            summaryView.StatusPanel.Animate = false;
            summaryView.SaveButtonEnabled = true;

            if (e.Cancelled == true)
            {
                summaryView.StatusPanel.Prompt = "Aborted saving policy!";
                summaryView.ShowNextPage = true;
            }

            // Success is judged by e.Error and galrirexSaveFlag. DoWork sets it to 1 on cancellation, so this
            // branch is reached only after a save with no failed policies.
            if (e.Error == null && galrirexSaveFlag == 0)
            {
                summaryView.StatusPanel.Prompt = "Policy saved successfully!";
                summaryView.ShowNextPage = false;                
                // Later saves pass true for the edit flag, because gotoDeploymentPage reads
                // base.IsEditPolicy into the worker's arguments.
                base.IsEditPolicy = true;   // after applying changes once, user is editing his policy. so setting this property to true.

                //To Navigate back to the deployment usercontrol after successful save
                gotoGALRIREXDeployPage();
            }
            else
            {
                summaryView.StatusPanel.Prompt = "Failed to save policy!";
                summaryView.ShowNextPage = true;
            }

        }

        /// <summary>
        /// DoWork reports 1 just before SavePolicy and 100 after it, so the status panel animates
        /// only while the save runs. Save stays disabled on every report.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            summaryView.SaveButtonEnabled = false;
            if (e.ProgressPercentage == 1)
            {
                summaryView.StatusPanel.Animate = true;
            }
            else
            {
                summaryView.StatusPanel.Animate = false;
            }
        }

        /// <summary>
        /// Runs on a pool thread and saves dictMap, the copy taken by gotoDeploymentPage. It reads
        /// the edit flag from args[1], which was captured on the UI thread when the save started.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] args = (object[])e.Argument;
            bool isEditPolicy = (bool)args[1];

            worker.ReportProgress(1);
            // Cancellation is checked only once, before the save. A CancelAsync that arrives while
            // SavePolicy is running does not stop it.
            if (!worker.CancellationPending)
            {
                // SavePolicy is a delegate on the manager, invoked with the core instance, the
                // policy name, the copied map and the edit flag. It fills failedPolicies through
                // its out parameter.
                pluginInfoManager.SavePolicy.Invoke(mikCore, pluginInfoManager.PolicyName, dictMap, out failedPolicies, isEditPolicy);
                if (failedPolicies.Count > 0)
                {
                    // Example: two failed saves in a row leave the flag at 2, and one later save
                    // with no failures resets it to 0.
                    galrirexSaveFlag++;
                }
                else
                {
                    galrirexSaveFlag = 0;
                }
            }
            else
            {
                e.Cancel = true;
                galrirexSaveFlag = 1;
                return;
            }
            worker.ReportProgress(100);

            // Returns the same argument array as the result; the completion handler only reads
            // Cancelled and Error.
            e.Result = args;
        }

        private void automatedDriverManagementPolicy()
        {
            // The lookup title must match the one set in InitializeNavigationController.
            // notifyNavigationTreeChanged is called only when someone has subscribed to it.
            NavigationNode2 node2ADU = navController.GetNodeFromTitle("Automate Updates Management");
            navController.SelectedNode = node2ADU;
            if (null != notifyNavigationTreeChanged)
            {
                notifyNavigationTreeChanged();
            }
        }

        private void baselineConfigurationPolicy()
        {
            NavigationNode2 node2BDC = navController.GetNodeFromTitle("Set Standard Configuration");
            navController.SelectedNode = node2BDC;
            if (null != notifyNavigationTreeChanged)
            {
                notifyNavigationTreeChanged();
            }
        }

        private void cancelTabPage()
        {
            // CancelAsync only sets CancellationPending, which DoWork checks before saving. It
            // needs WorkerSupportsCancellation, which assignButtonEvents sets to true.
            worker.CancelAsync();
            if (null != notifyClosePolicy)
            {
                notifyClosePolicy();
            }
        }

        private void saveAutomatedDriverManagement()
        {
            // Moves to the Windows User Account page after the update or baseline page is saved.
            NavigationNode2 GALRIREXUac2 = navController.GetNodeFromTitle("Windows User Account");
            navController.SelectedNode = GALRIREXUac2;
        }

        private void gotoSummaryPage()
        {
            NavigationNode2 node2Summary = navController.GetNodeFromTitle("Summary");
            navController.SelectedNode = node2Summary;
            if (null != notifyNavigationTreeChanged)
            {
                notifyNavigationTreeChanged();
            }
            // Rebuilds the summary rows after selecting the node, so each visit shows the current
            // page values.
            summaryView.SummaryDataList = this.SummaryPageData;
        }

        /// <summary>
        /// Despite its name, this method starts the save: it copies the settings and runs the
        /// worker. The move to the Deployment Policy page happens in Worker_RunWorkerCompleted, and
        /// only after a successful save.
        /// </summary>
        private void gotoDeploymentPage()
        {
            try
            {
                // Disable the save button
                summaryView.SaveButtonEnabled = false;

                galrirexDeployView.TSName = pluginInfoManager.PolicyName;

                // Copies the dictionaries on the UI thread before the worker starts, so DoWork
                // reads a map that the pages do not change.
                dictMap = CloneDictionaryMap(pluginInfoManager);

                //Starting background worker to copy the files and save the policy
                summaryView.StatusPanel.Visibility = System.Windows.Visibility.Visible;
                summaryView.StatusPanel.Prompt = "Saving Policy..";
                worker.WorkerSupportsCancellation = true;
                // Must be true before RunWorkerAsync, because DoWork calls ReportProgress, which
                // throws InvalidOperationException when progress reporting is off.
                worker.WorkerReportsProgress = true;

                // The policy name goes in index 0 and the current edit flag in index 1, the index
                // DoWork reads.
                object[] args = { pluginInfoManager.PolicyName, base.IsEditPolicy };
                // RunWorkerAsync throws InvalidOperationException if a save is still running, and
                // the catch below then asks that save to cancel.
                worker.RunWorkerAsync(args);
            }
            catch (Exception)
            {
                worker.CancelAsync();
            }
        }

        private void gotoGALRIREXDeployPage()
        {
            NavigationNode2 node2Development = navController.GetNodeFromTitle("Deployment Policy");
            navController.SelectedNode = node2Development;
            if (null != notifyNavigationTreeChanged)
            {
                notifyNavigationTreeChanged();
            }
        }

        private void SaveTaskSequence()
        {
            // Synchronous counterpart of Worker_DoWork: it snapshots the data and saves on the
            // calling thread, with the same galrirexSaveFlag rules.
            dictMap = CloneDictionaryMap(pluginInfoManager);

            //SaveTaskSequence
            pluginInfoManager.SavePolicy.Invoke(mikCore, pluginInfoManager.PolicyName, dictMap, out failedPolicies, base.IsEditPolicy);
            // A non-empty failedPolicies list adds one to the flag; an empty list resets it to 0.
            if (failedPolicies.Count > 0)
            {
                galrirexSaveFlag++;
            }
            else
            {
                galrirexSaveFlag = 0;
            }
        }
        #endregion
    }
}
