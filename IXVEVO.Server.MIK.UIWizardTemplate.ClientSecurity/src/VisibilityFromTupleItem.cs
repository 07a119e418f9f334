/*
 * WPF value converter that hides an empty tuple slot: null, empty or non-string values and the "No
 * credential at all" placeholder give Collapsed, and any other string gives Visible. ConvertBack
 * throws, so it serves one-way bindings only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties;
namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public class VisibilityFromTupleItem : IValueConverter
    {
        public object Convert(object value,
            Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string tupleItem = value as string;

            if (string.IsNullOrEmpty(tupleItem))
                return Visibility.Collapsed;
            else if (tupleItem == "No credential at all")
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value,
            Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
