/*
 * Event contract that reports a string key and an object value through NotifyHandler.
 */
using System;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
	public delegate void NotifyHandler(String paramKey, Object paramValue);

	public interface IPluginDictionaryChangeNotifier
	{
		event NotifyHandler KeyValueChanged;
	}
}
