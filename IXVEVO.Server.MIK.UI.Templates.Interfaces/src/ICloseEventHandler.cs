/*
 * Single callback contract for closing a tab, with no arguments or result.
 */
namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
	public interface ICloseEventHandler
	{
		void CloseTab();
	}
}
