using System;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
	/// <summary>
	/// Lets the summary Edit link find the page that owns a setting.
	/// </summary>
	public interface ISummaryViewEditHandler
	{
		// To extract page title to be searhed in UI for placement of page selection once
		// Edit Link is clicked on Summary Page
		String GetTabPageTitleFromSettingID(string settingID);
	}

}
