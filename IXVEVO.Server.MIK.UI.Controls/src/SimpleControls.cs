using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace WPFUserControls
{
    /// <summary>
    /// A wrapped block of text that a settings page places between its inputs.
    /// </summary>
    public class TextBlockUserCotrol : UserControl
    {
        public TextBlockUserCotrol()
        {
            Content = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(5) };
        }
    }

    /// <summary>
    /// An information sign followed by the text ImageText.
    /// </summary>
    public class ImageWithLabel : UserControl
    {
        public static readonly DependencyProperty ImageTextProperty =
            DependencyProperty.Register("ImageText", typeof(string), typeof(ImageWithLabel));

        public ImageWithLabel()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock { Text = "\u24D8", Margin = new Thickness(0, 0, 5, 0), FontWeight = FontWeights.Bold });
            TextBlock label = new TextBlock { TextWrapping = TextWrapping.Wrap };
            label.SetBinding(TextBlock.TextProperty, new Binding("ImageText") { Source = this });
            panel.Children.Add(label);
            Content = panel;
        }

        public string ImageText
        {
            get { return (string)GetValue(ImageTextProperty); }
            set { SetValue(ImageTextProperty, value); }
        }
    }

    /// <summary>
    /// A combo box that filters by what is typed in it.
    /// </summary>
    public class SearchableComboBox : ComboBox
    {
        public SearchableComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = true;
        }
    }

    /// <summary>
    /// A flat button that shows its tool tip text as its face.
    /// </summary>
    public class ImageBackgroundButton : Button
    {
        public ImageBackgroundButton()
        {
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            SetBinding(ContentProperty, new Binding("ToolTip") { Source = this });
        }
    }

    /// <summary>
    /// A drop-down of check boxes: Items are the choices, SelectedItemsList the checked ones, and
    /// NotifyEvent is raised on every check or uncheck.
    /// </summary>
    public class ComboboxWithCheckbox : UserControl
    {
        private readonly ComboBox combo = new ComboBox();

        public event EventHandler NotifyEvent;

        public ComboboxWithCheckbox()
        {
            Content = combo;
        }

        public List<string> SelectedItemsList { get; } = new List<string>();

        public List<string> Items
        {
            get { return combo.Items.Cast<CheckBox>().Select(c => (string)c.Content).ToList(); }
            set
            {
                combo.Items.Clear();
                SelectedItemsList.RemoveAll(s => !value.Contains(s));
                foreach (string item in value)
                {
                    CheckBox box = new CheckBox { Content = item, IsChecked = SelectedItemsList.Contains(item) };
                    box.Checked += (s, e) => { SelectedItemsList.Add(item); NotifyEvent?.Invoke(this, EventArgs.Empty); };
                    box.Unchecked += (s, e) => { SelectedItemsList.Remove(item); NotifyEvent?.Invoke(this, EventArgs.Empty); };
                    combo.Items.Add(box);
                }
            }
        }
    }

    /// <summary>
    /// The arrow a sorted list column header shows: up for ascending, down for descending.
    /// </summary>
    public class SortAdorner : Adorner
    {
        private static readonly Geometry ascending = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
        private static readonly Geometry descending = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public SortAdorner(UIElement element, ListSortDirection direction) : base(element)
        {
            Direction = direction;
        }

        public ListSortDirection Direction { get; private set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (AdornedElement.RenderSize.Width < 20)
            {
                return;
            }
            drawingContext.PushTransform(new TranslateTransform(AdornedElement.RenderSize.Width - 12, (AdornedElement.RenderSize.Height - 5) / 2));
            drawingContext.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? ascending : descending);
            drawingContext.Pop();
        }
    }
}
