/*
 * Common contract for manifest tree nodes; each node exposes a Name string.
 */
using System;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
	public interface IItem
	{
		String Name { get; }
	}
}
