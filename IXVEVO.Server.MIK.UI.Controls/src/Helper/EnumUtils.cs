using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace WPFUserControls.Helper
{
    /// <summary>
    /// Enum values as the policies store them: the text of a value's [Description], or its name
    /// where it has none.
    /// </summary>
    public static class EnumUtils
    {
        public static string GetDescriptionString(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute description = field?.GetCustomAttribute<DescriptionAttribute>();
            return description != null ? description.Description : value.ToString();
        }

        /// <summary>
        /// The value of enumType whose description or name is the stored text (case ignored); a
        /// stored value already of that type is returned as it is, and unknown text gives the
        /// type's first value.
        /// </summary>
        public static object GetEnumValue(Type enumType, object storedValue, Type defaultType)
        {
            if (storedValue != null && storedValue.GetType() == enumType)
            {
                return storedValue;
            }
            string text = Convert.ToString(storedValue);
            foreach (Enum value in Enum.GetValues(enumType))
            {
                if (string.Equals(value.GetDescriptionString(), text, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(value.ToString(), text, StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
            }
            return Enum.GetValues(defaultType).Cast<object>().First();
        }
    }

    /// <summary>
    /// Shows an enum value by its description (ControlStyles.xaml, EnumDescriptionTemplate).
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum e ? e.GetDescriptionString() : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return EnumUtils.GetEnumValue(targetType, value, targetType);
        }
    }
}
