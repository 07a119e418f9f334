using System;
using System.Collections.Generic;

using IXVEVO.Server.MIK.SDKCore;
using WPFUserControls;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
    /// <summary>
    /// Raised when the policy editor should close.
    /// </summary>
    public delegate void ClosePolicyHandler();
    public delegate void NavigationTreeChangedHandler();
    public delegate bool DictionaryCompareHandler(Dictionary<String, Object> dict1, Dictionary<String, Object> dict2);
    public interface IPluginWizardUI
    {
        // Tab Page Title
        String PluginTitle { get; }

        // Tab Page Info
        PluginStartupPageInfo StartPageInfo
        {
            get;
        }

        // Plugin Identitfying Image
        System.Drawing.Image PluginImage { get; }


        // Tab Pages
        // get Control based on the Index
        System.Windows.Forms.Control GetTabPageControl(int index);

        // Tab Page count
        int PagesCount { get; }

        // Plugin data manager
        IPluginInformationManager PluginDataManager { get; }

        // Plugin Summary Data Collections
        Dictionary<string, String > SummaryGroups
        {
            get;
        }

        // Plugin Summary Data
        Dictionary<string, object> SummaryDataDictionary
        {
            get;
        }

        // Plugin Summary Data Collections
        List<PluginSummaryData> SummaryPageData
        {
            get;
        }

        /// <summary>
        /// Assigned by the host after construction so the plugin can drive page navigation.
        /// </summary>
        NavigationController2 NavigationController
        {
            get;
            set;
        }

        // Plugin revoke status
        bool IsRevoked
        {
            get;
            set;
        }

        // Plugin revoke status
        bool IsRevokeSupported
        {
            get;
        }

        // Dictionary compare action
        DictionaryCompareHandler DictionaryComparer
        {
            get;
        }

        /// <summary>
        /// Raised when the set of pages changes and the navigation tree must be rebuilt.
        /// </summary>
        event NavigationTreeChangedHandler NavigationTreeChanged;
        event ClosePolicyHandler ClosePolicy; 

        /// <summary>
        /// Indicates whether a password request is required
        /// </summary>
        bool BiosPasswordRequired { get; }

        /// <summary>
        /// Set the baseline bios password (used to decrypt current bios settings),
        /// </summary>
        string BaselineBiosPassword { set; }

	    /// <summary>
	    /// Features this wizard covers, in the same order the data manager uses.
	    /// </summary>
	    List<FeatureType> SupportedFeatureList { get; }

        bool IsEditPolicy { get; set; }
        bool IsBottomNavigationRequired{ get; set;}
        /// <summary>
        /// Marks a policy saved into a task sequence rather than a plain policy.
        /// </summary>
        bool IsTaskSequencePolicy { get; set;}
    }
}
