/*
 * Contract exposing a tab name string that can be read and set.
 */
using System;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
	public interface ICredentialVisibility
	{
		String TabName { get; set; }
	}
}
