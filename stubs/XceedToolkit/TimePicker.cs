// Stand-in for the WPF toolkit's TimePicker: a text box that shows and reads a time of day as
// "HH:mm", with the picked time as Value (null while the text is no time).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class TimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(TimePicker),
            new PropertyMetadata(null, (d, e) => ((TimePicker)d).ShowValue()));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private DateTime? ReadText()
        {
            DateTime time;
            return DateTime.TryParseExact(Text, "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ? DateTime.Today + time.TimeOfDay : (DateTime?)null;
        }

        // The text follows a value set from code; a value the typing made from the text keeps the text as typed.
        private void ShowValue()
        {
            if (ReadText()?.TimeOfDay != Value?.TimeOfDay)
            {
                Text = Value.HasValue ? Value.Value.ToString("HH:mm", CultureInfo.InvariantCulture) : string.Empty;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            Value = ReadText();
        }
    }
}
