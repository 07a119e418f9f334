/*
 * Builds WPF DataTemplate objects at run time by parsing XAML strings, one template per editor
 * column: class, field, operator and value. Each method registers XML namespace prefixes on a
 * ParserContext so that XamlReader.Parse can resolve the presentation elements, the x: directives
 * and the converter and control types of the local and UsrCtrls prefixes. When parsing fails, the
 * exception is logged and the method returns null, so callers get null rather than an exception.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IXVEVO.Server.MIK.Report
{
    using IXVEVO.Server.MIK.Logger;
    using System.Windows.Markup;

    /// <summary>
    /// Stateless: each call parses its XAML again and returns a new DataTemplate instance.
    /// </summary>
    internal static class HWIDataTemplateHelper
    {
        /// <summary>
        /// The template shows a searchable combo box whose items come from ClassNameList on the
        /// row's data context, and writes the chosen item back to ClassName through a two-way
        /// binding.
        /// </summary>
        public static DataTemplate GetClassDataTemplate()
        {
            try
            {
                // The XAML attributes use single quotes, so the verbatim string needs no doubled
                // double quotes.
                string xaml = @"<DataTemplate>                                  
                                   <UsrCtrls:SearchableComboBox                                       
                                    ItemsSource='{Binding ClassNameList}'
                                    SelectedItem='{Binding ClassName, Mode=TwoWay}'
                                    >
                                    </UsrCtrls:SearchableComboBox> 
                                   </DataTemplate>";

                ParserContext context = new ParserContext();
                // The assembly list is empty because each clr-namespace mapping below names its
                // own assembly.
                context.XamlTypeMapper = new XamlTypeMapper(new string[0]);
                // The empty prefix lets unprefixed elements such as DataTemplate, ComboBox and
                // TextBox resolve to WPF types; the x prefix is needed for x:Key and x:Name.
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
                // The prefix must match the UsrCtrls: tag in the XAML. If the assembly cannot be
                // loaded, Parse throws and the catch below returns null.
                context.XmlnsDictionary.Add("UsrCtrls", "clr-namespace:WPFUserControls;assembly=IXVEVO.Server.MIK.UI.Controls");

                // The cast holds because the root element of the XAML is DataTemplate.
                return (DataTemplate)XamlReader.Parse(xaml, context);
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so a bad template shows up only as a null
                // return and a log entry.
                LogService.GetInstance().Error(e);
                return null;
            }
        }
        /// <summary>
        /// The Field column shows each item of FieldList by its Name property. IsEnabled is bound
        /// to the combo box's own ItemsSource through RelativeSource Self, so the converter decides
        /// from the item list itself whether the box can be used.
        /// </summary>
        public static DataTemplate GetFieldsDataTemplate()
        {
            try
            {
                // The converter is declared in DataTemplate.Resources so that the StaticResource
                // lookup in IsEnabled finds it within the template's own scope.
                string xaml = @"<DataTemplate> 
                                        <DataTemplate.Resources>
                                            <local:FieldsComboboxEnableConverter x:Key='FieldsComboboxEnableConverter'/>
                                        </DataTemplate.Resources>
                                        <UsrCtrls:SearchableComboBox                                        
                                        ItemsSource='{Binding FieldList}'
                                        DisplayMemberPath='Name'
                                        SelectedItem='{Binding Field, Mode=TwoWay}'
                                        IsEnabled='{Binding ItemsSource, Converter={StaticResource FieldsComboboxEnableConverter},  RelativeSource={RelativeSource Self}}'
                                        >
                                        </UsrCtrls:SearchableComboBox>
                                    </DataTemplate>";

                ParserContext context = new ParserContext();
                context.XamlTypeMapper = new XamlTypeMapper(new string[0]);
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
                // Maps the local prefix to this assembly, where the enable converters are looked
                // up.
                context.XmlnsDictionary.Add("local", "clr-namespace:IXVEVO.Server.MIK.Report;assembly=IXVEVO.Server.MIK.Report");
                context.XmlnsDictionary.Add("UsrCtrls", "clr-namespace:WPFUserControls;assembly=IXVEVO.Server.MIK.UI.Controls");

                return (DataTemplate)XamlReader.Parse(xaml, context);
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(e);
                return null;
            }
        }
        /// <summary>
        /// The operator column uses a plain ComboBox that needs EnumDescriptionTemplate and
        /// ComboBoxHPStyle from the merged ControlStyles.xaml dictionary. Those keys must exist
        /// there for the StaticResource references to resolve.
        /// </summary>
        public static DataTemplate GetConditionTemplate()
        {
            try
            {
                // The merged dictionary and the converter sit in the same ResourceDictionary, so
                // both the style keys and the converter key are visible to the ComboBox.
                string xaml = @"<DataTemplate>
                                    <DataTemplate.Resources>
                                        <ResourceDictionary>
                                            <ResourceDictionary.MergedDictionaries>
                                                <ResourceDictionary Source='/IXVEVO.Server.MIK.UI.Controls;component/ResourceDictionaryAssets/ControlStyles.xaml'/>
                                            </ResourceDictionary.MergedDictionaries>        
                                            <local:OperatorComboboxEnableConverter x:Key='OperatorComboboxEnableConverter'/>
                                        </ResourceDictionary>
                                    </DataTemplate.Resources>
                                    <ComboBox                        
                                          ItemTemplate='{StaticResource EnumDescriptionTemplate}'
                                          Style='{StaticResource ResourceKey=ComboBoxHPStyle}'
                                          ItemsSource='{Binding ConditionList}'
                                          SelectedItem='{Binding Condition, Mode=TwoWay}'
                                          IsEnabled='{Binding ItemsSource, Converter={StaticResource OperatorComboboxEnableConverter},  RelativeSource={RelativeSource Self}}'
                                          />
                            </DataTemplate> ";

                ParserContext context = new ParserContext();
                context.XamlTypeMapper = new XamlTypeMapper(new string[0]);
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
                context.XmlnsDictionary.Add("local", "clr-namespace:IXVEVO.Server.MIK.Report;assembly=IXVEVO.Server.MIK.Report");
                context.XmlnsDictionary.Add("UsrCtrls", "clr-namespace:WPFUserControls;assembly=IXVEVO.Server.MIK.UI.Controls");
                                
                return (DataTemplate)XamlReader.Parse(xaml, context);
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(e);
                return null;
            }
        }
        /// <summary>
        /// The Text binding is two-way. Unlike the combo columns, enabling comes from the row's
        /// Field value through ValueTextboxEnableConverter rather than from the control itself.
        /// </summary>
        public static DataTemplate GetInputValueTemplate()
        {
            try
            {
                // The name txtValue is scoped to each template instance, so every row can carry
                // its own txtValue without a clash.
                string xaml = @"<DataTemplate> 
                                        <DataTemplate.Resources>
                                            <local:ValueTextboxEnableConverter x:Key='ValueTextboxEnableConverter'/>
                                        </DataTemplate.Resources>
                                        <TextBox x:Name='txtValue'  MinHeight='20' HorizontalAlignment='Stretch'
                                         Text = '{Binding Text, Mode=TwoWay}'
                                         IsEnabled = '{Binding Field, Converter={StaticResource ValueTextboxEnableConverter}}'
                                         />
                                    </DataTemplate>";

                ParserContext context = new ParserContext();
                context.XamlTypeMapper = new XamlTypeMapper(new string[0]);
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
                // Only the x and local prefixes are registered, since TextBox is a presentation
                // element and no UsrCtrls type is used here.
                context.XmlnsDictionary.Add("local", "clr-namespace:IXVEVO.Server.MIK.Report;assembly=IXVEVO.Server.MIK.Report");                                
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
