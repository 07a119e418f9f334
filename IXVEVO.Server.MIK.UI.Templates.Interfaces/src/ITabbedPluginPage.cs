namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
	// Common Interface for handling all the tab controls
	public interface ITabbedPluginPage
	{
		/// <summary>
		/// Page loads its controls from the shared dictionaries.
		/// </summary>
		void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager);

		/// <summary>
		/// Page writes its controls back before navigation or save.
		/// </summary>
		void PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInformationManager);
	}
}
