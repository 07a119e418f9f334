/*
 * Two WPF value converters turn a bound boolean into display text for one-way bindings: one gives
 * "Yes" or "No", the other "Enabled" or "Disabled".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IXVEVO.Server.MIK.UIWizardTemplate.PhoneWise.Converters
{
    public class BoolToYesNoConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool, because the cast unboxes it directly: a null value
            // or any other type throws before any text is chosen.
            bool paramValue = (bool)value;
            string convertedValue = string.Empty;

            // Only true gives "Yes". False takes the else branch.
            if (true == paramValue && paramValue == true)
            {
                convertedValue = "Yes";
            }
            else
            {
                convertedValue = "No";
            }
            return convertedValue;
        }

        /// <summary>
        /// Converting text back throws, so this converter only suits one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public class BoolToEnabledDisabledConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The same boxed-bool rule applies here as in BoolToYesNoConverter.
            bool paramValue = (bool)value;
            string convertedValue = string.Empty;

            // Only true gives "Enabled". False gives "Disabled".
            if (true == paramValue && paramValue == true)
            {
                convertedValue = "Enabled";
            }
            else
            {
                convertedValue = "Disabled";
            }
            return convertedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
