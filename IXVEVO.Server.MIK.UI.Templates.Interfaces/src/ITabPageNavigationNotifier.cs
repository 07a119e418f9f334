using System;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
	public interface ITabPageNavigationNotifier
	{
        /// <summary>
        /// Runs before a page is shown; false blocks entry.
        /// </summary>
        bool PreInitialise(String currentTabPageName);
		/// <summary>
		/// Runs on leaving a page; false stops navigation and message explains why.
		/// </summary>
		bool PostValidate(String tabPageName, out String message);
		// This function define list of Cleanup actions needed to be performed before
		// the save button click event takes palce
		bool PreSavePolicyCheck(out String errorMessage);
	}
}
