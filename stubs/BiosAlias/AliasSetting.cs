// Stand-in for com.hp.dfm.biosalias (the maker's BIOS alias library, not served by any registry):
// the objects an alias file is read into. Builder.cs reads them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace com.hp.dfm.biosalias
{
    public enum DatatypeEnumeration { Password, Textbox, ENUM_PLAIN_TEXT, Numeric, FixedLengthOrderedListString, DatatypeWithValues, STRING, DECIMAL }

    public enum AccessEnumeration { ReadOnly, ReadOnlyNotPreservedDuringSystemReset, ReadWrite, WriteOnly }

    /// <summary>The settings read from one alias file, with the categories the file names.</summary>
    public class CollectionOf<T> : List<T>
    {
        public List<CategorySetting> Categories { get; set; } = new List<CategorySetting>();
    }

    public class CategorySetting
    {
        public string Name { get; set; }

        /// <summary>Title per language ("en", "de", ...).</summary>
        public Dictionary<string, string> Titles { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>One value a BIOS setting can take.</summary>
    public class SettingValue
    {
        public string Name { get; set; }

        /// <summary>Shown text; null for a value that only carries a pattern.</summary>
        public string Label { get; set; }

        /// <summary>The raw BIOS strings that stand for this value.</summary>
        public List<string> Values { get; set; } = new List<string>();

        /// <summary>(target alias name, value name to set or null, pattern to extract with or null).</summary>
        public List<Tuple<string, string, string>> Cascade { get; set; } = new List<Tuple<string, string, string>>();
    }

    /// <summary>A setting as the user sees it, mapped to one or more BIOS settings.</summary>
    public class AliasSetting
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public bool Visible { get; set; }
        public string DisplayMask { get; set; }
        public int InCategoryOrdering { get; set; }
        public bool IsEnforceable { get; set; }
        public AccessEnumeration AccessPermissions { get; set; }
        public Dictionary<string, string> Labels { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Descriptions { get; set; } = new Dictionary<string, string>();
        public List<SettingDefinition> Settings { get; set; } = new List<SettingDefinition>();

        /// <summary>Label in the current culture's language, else the English one, else the name.</summary>
        public string SettingName
        {
            get
            {
                string lang = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                return Labels.TryGetValue(lang, out string label) || Labels.TryGetValue("en", out label) ? label : Name;
            }
        }

        /// <summary>One BIOS setting behind the alias; views bind to its selection and value.</summary>
        public class SettingDefinition : INotifyPropertyChanged
        {
            private dynamic selectedValue = string.Empty;
            private bool isSelected;

            public event PropertyChangedEventHandler PropertyChanged;

            public string Name { get; set; }
            public DatatypeEnumeration Type { get; set; }
            public List<SettingValue> Values { get; set; } = new List<SettingValue>();

            /// <summary>(default value, its label); null when the file gives no default.</summary>
            public Tuple<string, string> Default { get; set; }

            public dynamic SelectedValue
            {
                get { return selectedValue; }
                set { selectedValue = value; Changed(nameof(SelectedValue)); }
            }

            public bool IsSelected
            {
                get { return isSelected; }
                set { isSelected = value; Changed(nameof(IsSelected)); }
            }

            private void Changed(string property)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
