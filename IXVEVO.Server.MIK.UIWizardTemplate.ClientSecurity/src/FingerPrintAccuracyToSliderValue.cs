/*
 * Maps a fingerprint accuracy to a slider position on a base-10 log scale offset by basePower, and
 * back again.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public class FingerPrintAccuracyToSliderValue : IValueConverter
    {
        const int basePower = 4;

        public Object Convert(Object value, Type targetType, Object parameter,
                 CultureInfo culture)
        {
            // The value must be a boxed int. 100000 gives 5 - 4 = 1. Anything from 0 to 9999
            // clamps to 0, and the result is truncated.
            int accuracy = (int)value;
            double sliderValue = System.Math.Log10(accuracy);
            sliderValue -= basePower;

            if (sliderValue < 0)
                sliderValue = 0;
            return (int)sliderValue;
        }


        public Object ConvertBack(Object value, Type targetType, Object parameter,
                 CultureInfo culture)
        {

            // The inverse: the value must be a boxed double, and slider 2 returns 10^6 as a
            // double.
            double sliderValue = (double)value;
            return System.Math.Pow(10, sliderValue + basePower);
        }


    }
}
