using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.Integration;

using IXVEVO.Server.MIK.SDKCore;
using WPFUserControls;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
    /// <summary>
    /// Base of the plugin wizards: holds the plugin's navigation tree (navController) and its
    /// data manager (pluginInfoManager), and moves data between the manager and every page that
    /// implements ITabbedPluginPage. A plugin builds both in its constructor and overrides what
    /// it shows.
    /// </summary>
    public abstract class TabbedPluginUIBase2 : IPluginWizardUI
    {
        protected IPluginInformationManager pluginInfoManager;
        protected NavigationController2 navController;
        protected Dictionary<string, string> summaryGroups = new Dictionary<string, string>();
        protected NavigationTreeChangedHandler notifyNavigationTreeChanged;
        protected ClosePolicyHandler notifyClosePolicy;
        protected bool isRevokeSupported;

        public abstract string PluginTitle { get; }

        public abstract System.Drawing.Image PluginImage { get; }

        public abstract bool BiosPasswordRequired { get; }

        public abstract List<PluginSummaryData> SummaryPageData { get; }

        /// <summary>
        /// Null: the wizard builds no start page.
        /// </summary>
        public virtual PluginStartupPageInfo StartPageInfo => null;

        public virtual Dictionary<string, string> SummaryGroups => summaryGroups;

        /// <summary>
        /// The summary as setting name to value.
        /// </summary>
        public virtual Dictionary<string, object> SummaryDataDictionary
        {
            get { return SummaryPageData.ToDictionary(data => data.SettingName, data => data.SettingValue); }
        }

        /// <summary>
        /// Null: the wizard compares the dictionaries value by value.
        /// </summary>
        public virtual DictionaryCompareHandler DictionaryComparer => null;

        /// <summary>
        /// The baseline's BIOS password, set by the wizard for plugins that need it.
        /// </summary>
        public virtual string BaselineBiosPassword { protected get; set; }

        public IPluginInformationManager PluginDataManager => pluginInfoManager;

        public NavigationController2 NavigationController
        {
            get { return navController; }
            set { navController = value; }
        }

        public int PagesCount => navController.PageControls.Count;

        public System.Windows.Forms.Control GetTabPageControl(int index)
        {
            return new ElementHost { Child = navController.PageControls[index] };
        }

        public List<FeatureType> SupportedFeatureList => pluginInfoManager.SupportedFeatureList;

        public bool IsRevoked { get; set; }

        public bool IsRevokeSupported => isRevokeSupported;

        public bool IsEditPolicy { get; set; }

        public bool IsBottomNavigationRequired { get; set; } = true;

        public bool IsTaskSequencePolicy { get; set; }

        public event NavigationTreeChangedHandler NavigationTreeChanged
        {
            add { notifyNavigationTreeChanged += value; }
            remove { notifyNavigationTreeChanged -= value; }
        }

        public event ClosePolicyHandler ClosePolicy
        {
            add { notifyClosePolicy += value; }
            remove { notifyClosePolicy -= value; }
        }

        /// <summary>
        /// Fills every page that implements ITabbedPluginPage from the manager's dictionaries.
        /// </summary>
        protected virtual void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            foreach (ITabbedPluginPage page in navController.PageControls.OfType<ITabbedPluginPage>())
            {
                page.PopulateUIFromPluginDictionary(pluginInformationManager);
            }
        }

        /// <summary>
        /// Writes every page that implements ITabbedPluginPage back into the manager's dictionaries.
        /// </summary>
        protected virtual void PopulatePluginDictionaryFromUI()
        {
            foreach (ITabbedPluginPage page in navController.PageControls.OfType<ITabbedPluginPage>())
            {
                page.PopulatePluginDictionaryFromUI(pluginInfoManager);
            }
        }

        /// <summary>
        /// Handler for the manager's FeatureDictionaryChanged: a replaced dictionary is shown again.
        /// </summary>
        protected void FeatureDictionaryChanged(FeatureType featureType, Dictionary<string, object> featureDictionary)
        {
            PopulateUIFromPluginDictionary(pluginInfoManager);
        }
    }
}
