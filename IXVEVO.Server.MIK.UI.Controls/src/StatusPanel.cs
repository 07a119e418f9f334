using System.Windows;
using System.Windows.Controls;

namespace WPFUserControls
{
    /// <summary>
    /// A progress line: a bar that runs while Animate is set, the prompt, and details below it.
    /// </summary>
    public class StatusPanel : UserControl
    {
        private readonly ProgressBar bar = new ProgressBar { Height = 6, Visibility = Visibility.Collapsed };
        private readonly TextBlock prompt = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock details = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public StatusPanel()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(bar);
            panel.Children.Add(prompt);
            panel.Children.Add(details);
            Content = panel;
        }

        public bool Animate
        {
            get { return bar.IsIndeterminate; }
            set
            {
                bar.IsIndeterminate = value;
                bar.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string Prompt
        {
            get { return prompt.Text; }
            set { prompt.Text = value; }
        }

        public string Details
        {
            get { return details.Text; }
            set { details.Text = value; }
        }
    }
}
