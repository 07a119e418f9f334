/*
 * Base page that records one binding, a feature, a key, a getter and a setter, for each row its
 * subclass adds. The wizard calls PopulateUIFromPluginDictionary to push stored values into the
 * controls and PopulatePluginDictionaryFromUI to write control values back. Rows are built in
 * subclass constructors through Add, AddCheck, AddText, AddChoice or Bind for custom controls, and
 * appear top to bottom in call order inside a scrolling panel. Notify forwards a key and value to
 * whoever subscribed to the interface's KeyValueChanged event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Controls
{
    /// <summary>
    /// Base of the plain Client Security pages: a column of rows, each a check box, text box or
    /// choice that shows one key of one feature dictionary and writes it back. A row's label is a
    /// text, or the path of a FeatureGroupData of the wizard (the page's DataContext).
    /// </summary>
    public abstract class SettingsPage : UserControl, ITabbedPluginPage, IPluginDictionaryChangeNotifier
    {
        protected readonly StackPanel panel = new StackPanel { Margin = new Thickness(10) };
        /// <summary>
        /// Kept in registration order, which is also the order values are applied and written back.
        /// </summary>
        private readonly List<Tuple<FeatureType, string, Func<object>, Action<object>>> fields = new List<Tuple<FeatureType, string, Func<object>, Action<object>>>();
        private NotifyHandler notifyParent;

        /// <summary>
        /// Implemented explicitly, so subscribers attach through IPluginDictionaryChangeNotifier;
        /// subclasses raise it through Notify.
        /// </summary>
        event NotifyHandler IPluginDictionaryChangeNotifier.KeyValueChanged
        {
            add { notifyParent += value; }
            remove { notifyParent -= value; }
        }

        protected SettingsPage()
        {
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        protected void Notify(string key, object value)
        {
            // With no subscriber, nothing happens.
            notifyParent?.Invoke(key, value);
        }

        /// <summary>Adds a row and shows the label ("group:Path" binds the group's Label, with its Description as tip).</summary>
        protected T Add<T>(T control, string label) where T : FrameworkElement
        {
            // Six characters strip "group:", e.g. "group:SpareKey" binds "SpareKey.Label" and
            // "SpareKey.Description" against the page's DataContext.
            if (label != null && label.StartsWith("group:"))
            {
                string path = label.Substring(6);
                control.SetBinding(FrameworkElement.ToolTipProperty, new Binding(path + ".Description"));
                // Cleared so that the plain-text branch below does not add a second label.
                label = null;
                // Check boxes, buttons and other content controls show the group label as their
                // content; other controls get a bound TextBlock above them.
                if (control is ContentControl)
                {
                    control.SetBinding(ContentControl.ContentProperty, new Binding(path + ".Label"));
                }
                else
                {
                    TextBlock text = new TextBlock();
                    text.SetBinding(TextBlock.TextProperty, new Binding(path + ".Label"));
                    panel.Children.Add(text);
                }
            }
            if (label != null)
            {
                // Content controls take the text as their content; text boxes, sliders and combo
                // boxes get a TextBlock above with a small top gap.
                if (control is ContentControl content && !(control is ComboBox))
                {
                    content.Content = label;
                }
                else
                {
                    panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 6, 0, 0) });
                }
            }
            // Overwrites any margin the caller set on the control.
            control.Margin = new Thickness(0, 3, 0, 3);
            panel.Children.Add(control);
            return control;
        }

        /// <summary>Binds a control to a key: get reads the control, set shows the stored value.</summary>
        protected void Bind(FeatureType feature, string key, Func<object> get, Action<object> set)
        {
            // Keys are not checked for duplicates; two bindings of one key both load, and the one
            // registered last wins on write-back.
            fields.Add(Tuple.Create(feature, key, get, set));
        }

        protected CheckBox AddCheck(string label, FeatureType feature, string key, string on = "True", string off = "False")
        {
            CheckBox box = Add(new CheckBox(), label);
            // The check box is stored as the on or off string; on load, the stored value's text is
            // compared with on, ignoring case, and anything else unchecks, e.g. stored "1" checks
            // a box with on "1" but leaves one with the default "True" unchecked.
            Bind(feature, key, () => box.IsChecked == true ? on : off, value => box.IsChecked = on.Equals(Convert.ToString(value), StringComparison.OrdinalIgnoreCase));
            return box;
        }

        protected TextBox AddText(string label, FeatureType feature, string key)
        {
            TextBox box = Add(new TextBox { MaxWidth = 300, HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 120 }, label);
            // Convert.ToString turns a null value into an empty string, clearing the box.
            Bind(feature, key, () => box.Text, value => box.Text = Convert.ToString(value));
            return box;
        }

        /// <summary>A choice among shown texts, each standing for the value stored.</summary>
        protected ComboBox AddChoice(string label, FeatureType feature, string key, IDictionary<string, string> choices)
        {
            // The dictionary's pairs become the items: each shows its Value, and its Key is what
            // is selected and stored.
            ComboBox box = Add(new ComboBox { ItemsSource = choices, DisplayMemberPath = "Value", SelectedValuePath = "Key", HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 200 }, label);
            // A stored value that matches no key selects nothing, and the getter then writes null
            // back.
            Bind(feature, key, () => box.SelectedValue, value => box.SelectedValue = Convert.ToString(value));
            return box;
        }

        public virtual void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            // A missing dictionary or key leaves the control as it is, so constructor defaults
            // survive a load.
            foreach (var field in fields)
            {
                Dictionary<string, object> dictionary = pluginInformationManager[field.Item1];
                object value;
                if (dictionary != null && dictionary.TryGetValue(field.Item2, out value))
                {
                    field.Item4(value);
                }
            }
        }

        public virtual void PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInformationManager)
        {
            // Features without a dictionary are skipped; for the rest, every bound key is written,
            // adding it if absent.
            foreach (var field in fields.Where(f => pluginInformationManager[f.Item1] != null))
            {
                pluginInformationManager[field.Item1][field.Item2] = field.Item3();
            }
        }
    }
}
