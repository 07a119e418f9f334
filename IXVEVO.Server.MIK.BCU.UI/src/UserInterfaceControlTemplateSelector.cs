using System;
using System.Windows;
using System.Windows.Controls;
using com.hp.dfm.biosalias;
using IXVEVO.Server.MIK.Logger;


namespace IXVEVO.Server.MIK.BCU.UI
{
    /// <summary>
    /// Chooses the input control for a setting from the type of its first definition; it returns
    /// null when no case matches or an exception is logged.
    /// </summary>
    public class UserInterfaceControlTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The data template for setting containing yes/no settings.
        /// </summary>
        public DataTemplate CheckBoxTemplate { get; set; }

        /// <summary>
        /// The data template for setting containing a read-only value.
        /// </summary>
        public DataTemplate TextBlockTemplate { get; set; }

        /// <summary>
        /// The data template for setting containing a string value.
        /// </summary>
        public DataTemplate TextBoxTemplate { get; set; }

        /// <summary>
        /// The data template for setting containing a password value.
        /// </summary>
        public DataTemplate PasswordTemplate { get; set; }

        /// <summary>
        /// The data template for setting containing an integer value.
        /// </summary>
        public DataTemplate IntegerUpDownTemplate { get; set; }

        /// <summary>
        /// The data template for setting containing a list of bootable devices.
        /// </summary>                              
        public DataTemplate OrderedListTemplate { get; set; }

        /// <summary>
        /// The data template for setting containing a value selected from a list.
        /// </summary>
        public DataTemplate ComboBoxTemplate { get; set; }

        /// <summary>
        /// The data template for setting containing a radio button toggle switch
        /// </summary>
        public DataTemplate ToggleSwitchEnableDisableTemplate { get; set; }
        public DataTemplate ToggleSwitchAvailableHiddenTemplate { get; set; }
        public DataTemplate ToggleSwitchAutomaticHiddenTemplate { get; set; }
        public DataTemplate ToggleSwitchYesNoTemplate { get; set; }

        /// <summary>
        /// Selects a template based on the item passed in based
        /// on the associated datatype and values.
        /// </summary>
        /// <param name="item">The item to use to derive the Template from.</param>
        /// <param name="container">The container the item is in.</param>
        /// <returns>A DataTemplate.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            AliasSetting setting = item as AliasSetting;
            DataTemplate dataTemplate = null;
            try
            {
                // Only the first definition is looked at; a null item or an empty Settings list
                // throws and gives null.
                var definition = setting.Settings[0];

                switch (definition.Type)
                {
                    case DatatypeEnumeration.ENUM_PLAIN_TEXT:
                        dataTemplate = TextBoxTemplate;
                        break;
                    case DatatypeEnumeration.Password:
                        dataTemplate = PasswordTemplate;
                        break;
                    case DatatypeEnumeration.Numeric:
                        dataTemplate = IntegerUpDownTemplate;
                        break;
                    case DatatypeEnumeration.FixedLengthOrderedListString:
                        dataTemplate = OrderedListTemplate;
                        break;
                    // Two-value settings are checked for a known pair in this order:
                    // Enable/Disable, Available/Hidden, Auto/Manual by name, then Yes/No by label;
                    // the first match wins, and anything else uses a combo box.
                    case DatatypeEnumeration.DatatypeWithValues:
                        if (definition.Values.Count == 2)
                        {
                            // Names are compared in upper case, so "enable" matches, and either
                            // value may be in either position. Both values may also be the same
                            // word, e.g. two "ENABLE" values.
                            if (definition.Values[0].Name.ToUpper().Equals("ENABLE") || definition.Values[0].Name.ToUpper().Equals("DISABLE"))
                            {
                                if (definition.Values[1].Name.ToUpper().Equals("ENABLE") || definition.Values[1].Name.ToUpper().Equals("DISABLE"))
                                {
                                    dataTemplate = ToggleSwitchEnableDisableTemplate;
                                    break;
                                }
                            }
                            if (definition.Values[0].Name.ToUpper().Equals("AVAILABLE") || definition.Values[0].Name.ToUpper().Equals("HIDDEN"))
                            {
                                if (definition.Values[1].Name.ToUpper().Equals("AVAILABLE") || definition.Values[1].Name.ToUpper().Equals("HIDDEN"))
                                {
                                    dataTemplate = ToggleSwitchAvailableHiddenTemplate;
                                    break;
                                }
                            }
                            if (definition.Values[0].Name.ToUpper().Equals("AUTO") || definition.Values[0].Name.ToUpper().Equals("MANUAL"))
                            {
                                if (definition.Values[1].Name.ToUpper().Equals("AUTO") || definition.Values[1].Name.ToUpper().Equals("MANUAL"))
                                {
                                    dataTemplate = ToggleSwitchAutomaticHiddenTemplate;
                                    break;
                                }
                            }
                            // Matches on labels rather than names; a null label throws here, and
                            // the catch then returns null rather than the combo box.
                            if (definition.Values[0].Label.ToUpper().Equals("YES") || definition.Values[0].Label.ToUpper().Equals("NO"))
                            {
                                if (definition.Values[1].Label.ToUpper().Equals("YES") || definition.Values[1].Label.ToUpper().Equals("NO"))
                                {
                                    dataTemplate = ToggleSwitchYesNoTemplate;
                                    break;
                                }
                            }
                            dataTemplate = ComboBoxTemplate;
                        }
                        else
                        {
                            dataTemplate = ComboBoxTemplate;    
                        }
                        break;
                }

            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception caught while selecting template based on the datatype and associated values", e);
            }
            return dataTemplate;
        }
    }
}
