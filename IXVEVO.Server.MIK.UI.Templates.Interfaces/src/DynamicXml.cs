/*
 * Wraps a manifest DynamicXml tree and turns it into a tree of IItem objects: groups, watched
 * items and their options. The constructor builds Items once by walking the tree recursively. The
 * update methods and the info properties read and write attributes in that same tree, so ToString
 * serializes every change, but Items is never rebuilt and keeps the values read at construction.
 * Boolean settings are stored as fixed strings under the info element, and their accessors swallow
 * lookup failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
	public sealed class ManifestObject
	{
		public ManifestObject(DynamicXml xml)
		{
			m_Xml = xml;
			Items = UpdateItems(m_Xml);
		}

		public IList<IItem> Items { get; private set; }

		/// <summary>
		/// Finds the element whose guid attribute equals id.ToString(), which gives the lowercase
		/// hyphenated form, and overwrites its watchStatus; an unmatched id is ignored without
		/// logging.
		/// </summary>
		public void UpdatedItemWatchStatus(Guid id, int watchStatus)
		{
			DynamicXml watchItem = m_Xml.GetElementFromAttribute("guid", id.ToString());
			if (watchItem != null)
			{
				watchItem["watchStatus"] = watchStatus.ToString();
			}
		}

		public void UpdateOptionSelectedStatus(String groupName, String optionName, bool? isSelected)
		{
			var option = m_Xml.GetOptionElement("groupName", groupName, "optionName", optionName);
			if (option != null)
			{
				// Both null and false write "0"; only true writes "1".
				option["selected"] = (isSelected == true) ? "1" : "0";
			}
			else
			{
				// Unlike a miss in UpdatedItemWatchStatus, a missing option is logged; a null
				// isSelected prints as an empty string.
				LogService.GetInstance().Error(string.Format("Item not found. Cannot update Group:{0}, Name:{1}, Selection:{2}",
											   groupName, optionName, isSelected.ToString()));
			}
		}

		public override String ToString()
		{
			return m_Xml.ToString();
		}

		private static IList<IItem> UpdateItems(DynamicXml parent)
		{
			var items = new List<IItem>(); 

			// Top-level groups are read under the watchedItems child, while top-level watched
			// items are read directly from parent; groups come first in the result.
			var watchedItems = parent.GetElement("watchedItems");

			foreach (var element in watchedItems.GetElements("group"))
			{
				items.Add(CreateGroup(element));
			}

            foreach (var element in parent.GetElements("watchedItem"))
			{
				items.Add(CreateWatchedItem(element));
			}

			return items;
		}

		private static Group CreateGroup(DynamicXml parent)
		{
			var items = new List<IItem>();

			// Recursion lets groups nest to any depth; within a group, subgroups precede watched
			// items.
			foreach (var element in parent.GetElements("group"))
			{
				items.Add(CreateGroup(element));
			}

			foreach (var element in parent.GetElements("watchedItem"))
			{
				items.Add(CreateWatchedItem(element));
			}

            return new Group((string)parent["name"],(string) parent["groupId"], items);
		}

		private static WatchedItem CreateWatchedItem(DynamicXml item)
		{
			// Values that fail to parse fall back to Guid.Empty and 0 rather than failing the
			// whole load.
			Guid id;
			if (!Guid.TryParse(item["guid"], out id))
			{
				id = Guid.Empty;
			}

			String description = item["description"];

			int watchStatus;
			if (!Int32.TryParse(item["watchStatus"], out watchStatus))
			{
				watchStatus = 0;
			}

            int installCheck;
            if (!Int32.TryParse(item["installCheck"], out installCheck))
            {
                installCheck = 0;
            }

            var list = new List<IItem>();
            // Options from every optionGroup are flattened into one list in document order; for
            // example, optionGroups with 2 and 3 options give 5 OptionItems.
            foreach (var optionGroup in item.GetElements("optionGroup"))
            {
                foreach (var option in optionGroup.GetElements("option"))
                {
                    list.Add(CreateOptionItem(option));
                }
            }

            return new WatchedItem(id, description, watchStatus, installCheck, list);
        }

		private static OptionItem CreateOptionItem(DynamicXml item)
		{
			String description = item["description"];
			String groupName = item["groupName"];
			String optionName = item["optionName"];

			int selected;
			if (!Int32.TryParse(item["selected"],  out selected))
			{
				selected = 0;
			}

			// The description attribute becomes Name; optionName and groupName are the keys
			// UpdateOptionSelectedStatus matches on.
			return new OptionItem(optionName, description, selected, groupName);
		}

		public bool EnableAutomaticUpdate 
		{
			get
			{
				try
				{
					DynamicXml info = m_Xml.GetElement("info");
					DynamicXml xml = info.GetElement("update");
					string enabled = xml["updateFrequencyInHours"];
					// Only the exact string "24" reads as enabled, so a stored "12" reads as
					// false; the setter writes only "24" or "-1".
					if (enabled == "24")
						return true;
					else
						return false;
				}
				catch
				{
					// Any exception from the lookups reads as disabled.
					return false;
				}
			}

			set
			{
				// If a lookup throws, the new value is dropped without an error.
				try
				{
					DynamicXml info = m_Xml.GetElement("info");
					DynamicXml xml = info.GetElement("update");
					if (value == true)
					{
						xml["updateFrequencyInHours"] = "24";
					}
					else
					{
						xml["updateFrequencyInHours"] = "-1";
					}
				}
				catch
				{
				}
			}
		}

		public bool EnableNetworkIsolation
		{
			get
			{
				try
				{
					DynamicXml info = m_Xml.GetElement("info");
					DynamicXml xml = info.GetElement("operationMode");
					string enabled = xml["selected"];
					// Only "medium" counts as enabled; clearing writes "low", so any other stored
					// mode also reads as false.
					if (enabled == "medium")
						return true;
					else
						return false;
				}
				catch
				{
					return false;
				}
			}

			set
			{
				try
				{
					DynamicXml info = m_Xml.GetElement("info");
					DynamicXml xml = info.GetElement("operationMode");
					if (value == true)
					{
						xml["selected"] = "medium";
					}
					else
					{
						xml["selected"] = "low";
					}
				}
				catch
				{
				}
			}
		}

		public string SelectedThresholdValue 
		{
			get
			{
				try
				{
					DynamicXml info = m_Xml.GetElement("info");
					DynamicXml xml = info.GetElement("repetitionRule");
					return xml["selected"];
				}
				catch
				{
					// A lookup failure yields an empty string rather than null.
					return "";
				}
			}
			set
			{
				try
				{
					DynamicXml info = m_Xml.GetElement("info");
					DynamicXml xml = info.GetElement("repetitionRule");
					xml["selected"] = value;
				}
				catch
				{
				}
			}
		}

		public List<string> GetThresholdValues()
		{
			List<string> outList = new List<string>();
			DynamicXml info = m_Xml.GetElement("info");
			DynamicXml xml = info.GetElement("repetitionRule");
			// Unlike the properties, this method has no try/catch, so lookup exceptions reach the
			// caller.
			var rules = xml.GetElements("rule");
			foreach (var rule in rules)
			{
				string val = rule["name"];
				// Keeps the first occurrence of each name, in order: rules named a, b, a give [a,
				// b].
				if (!outList.Contains(val))
					outList.Add(val);
			}
			return outList;
		}

		private readonly DynamicXml m_Xml;
	}

	public sealed class Group : IItem
	{
		/// <summary>
		/// The items list is stored as given, not copied, so later changes by the caller show
		/// through Items.
		/// </summary>
		public Group(String name, String groupId, IList<IItem> items)
		{
			Name = name;
			GroupId = groupId;
			Items = items;
		}

		public String Name { get; private set; }
		public IList<IItem> Items { get; private set; }
		public String GroupId { get; private set; }
	}

    public sealed class WatchedItem : IItem
	{
        /// <summary>
        /// The items list is stored as given, not copied; it holds only OptionItems when built by
        /// ManifestObject.
        /// </summary>
        public WatchedItem(Guid id, String name, int watchStatus, int installCheck, IList<IItem> items)
		{
			Id = id;
			Name = name;
			WatchStatus = watchStatus;
            InstallCheck = installCheck;
            Items = items;
		}

		public Guid Id { get; private set; }
		public String Name { get; private set; }
		public int WatchStatus { get; private set; }
        public int InstallCheck { get; private set; }
		public IList<IItem> Items { get; private set; }
	}

	public sealed class OptionItem : IItem
	{
		public OptionItem(String optionName, String description, int selected, String groupName)
		{
			OptionName = optionName;
			Name = description;
			Selected = selected;
			GroupName = groupName;
		}

		public string Name { get; private set; }
		public String OptionName { get; private set; }
		public int Selected { get; private set; }
		public String GroupName { get; private set; }		
	}
}
