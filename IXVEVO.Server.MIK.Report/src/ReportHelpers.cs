using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.Report
{
    public static class ReportIOUtils
    {
        /// <summary>Where saved reports are kept: the user's local application data.</summary>
        public static string GetReportFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXVEVO", "MIK", "Reports");
        }
    }

    /// <summary>Progress messages of the report pages; the pages have no status bar, so they go to the log.</summary>
    public static class StatusMessageHelper
    {
        public static void WriteMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                LogService.GetInstance().Info(message);
            }
        }
    }

    internal static class ReportTypeExtensions
    {
        /// <summary>The policy feature of a report type (same name; Sure Sense is the Sure Shield feature); Unknown for reports of no policy (Simple, NONE).</summary>
        public static FeatureType ToFeatureType(this ReportType reportType)
        {
            if (reportType == ReportType.SURE_SENSE_POLICY)
            {
                return FeatureType.SURE_SHIELD_POLICY;
            }
            FeatureType featureType;
            return Enum.TryParse(reportType.ToString(), out featureType) ? featureType : FeatureType.Unknown;
        }
    }

    /// <summary>The four cell templates of the condition editor's columns.</summary>
    public class PropertyDataTemplates
    {
        public PropertyDataTemplates(DataTemplate property1, DataTemplate property2, DataTemplate property3, DataTemplate property4)
        {
            Templates = new[] { property1, property2, property3, property4 };
        }

        public DataTemplate[] Templates { get; private set; }
    }

    /// <summary>The four headers of the condition editor's columns.</summary>
    public class PropertyColumnHeaders
    {
        public PropertyColumnHeaders(string property1, string property2, string property3, string property4)
        {
            Headers = new[] { property1, property2, property3, property4 };
        }

        public string[] Headers { get; private set; }
    }

    /// <summary>A combo box is enabled when it has something to choose.</summary>
    public class FieldsComboboxEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable items = value as IEnumerable;
            return items != null && items.GetEnumerator().MoveNext();
        }

        /// <summary>The binding is one way.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    public class OperatorComboboxEnableConverter : FieldsComboboxEnableConverter
    {
    }

    /// <summary>The value box is enabled once a field is chosen.</summary>
    public class ValueTextboxEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        /// <summary>The binding is one way.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>The cell templates of the bulletin report's condition editor; each is null if its XAML does not parse.</summary>
    internal static class BulletinDataTemplateHelper
    {
        public static DataTemplate GetCollectionDataTemplate()
        {
            return ReportTemplates.Parse(@"<DataTemplate><UsrCtrls:SearchableComboBox ItemsSource='{Binding CollectionList}' SelectedItem='{Binding DeviceCollection, Mode=TwoWay}'/></DataTemplate>");
        }

        public static DataTemplate GetPlatformTemplate()
        {
            return ReportTemplates.Parse(@"<DataTemplate><DataTemplate.Resources><local:FieldsComboboxEnableConverter x:Key='enable'/></DataTemplate.Resources>
                <ComboBox MinWidth='120' ItemsSource='{Binding PlatformList}' SelectedItem='{Binding Platform, Mode=TwoWay}'
                          IsEnabled='{Binding ItemsSource, Converter={StaticResource enable}, RelativeSource={RelativeSource Self}}'/></DataTemplate>");
        }

        /// <summary>The bulletin criterion binds the same condition names as the hardware one.</summary>
        public static DataTemplate GetConditionTemplate()
        {
            return HWIDataTemplateHelper.GetConditionTemplate();
        }

        public static DataTemplate GetTextValueTemplate()
        {
            return ReportTemplates.Parse(@"<DataTemplate><TextBox MinWidth='120' Text='{Binding Text, Mode=TwoWay}'/></DataTemplate>");
        }
    }

    internal static class ReportTemplates
    {
        /// <summary>A template from XAML with the report's and the shared controls' namespaces; null (logged) if it does not parse.</summary>
        public static DataTemplate Parse(string xaml)
        {
            try
            {
                ParserContext context = new ParserContext();
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
                context.XmlnsDictionary.Add("local", "clr-namespace:IXVEVO.Server.MIK.Report;assembly=IXVEVO.Server.MIK.Report");
                context.XmlnsDictionary.Add("UsrCtrls", "clr-namespace:WPFUserControls;assembly=IXVEVO.Server.MIK.UI.Controls");
                context.XmlnsDictionary.Add("helper", "clr-namespace:WPFUserControls.Helper;assembly=IXVEVO.Server.MIK.UI.Controls");
                return (DataTemplate)XamlReader.Parse(xaml, context);
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(e);
                return null;
            }
        }
    }
}
