/*
 * Three WPF controls built in code for composing credential policies. CredentialOptions redraws
 * its check boxes from Factors whenever SelectedCredentials changes, asking the static
 * FactorContainer.CredeVisibility which further factors may join the current choice.
 * FactorContainer wraps it in a titled, scrollable box. AllowedCredentialContainer redraws one row
 * per CredentialTuple whenever its list changes, and its Remove buttons edit that list, which
 * triggers the redraw.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Pages;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Controls
{
    /// <summary>
    /// The factors offered, one check box each. The ticked ones are SelectedCredentials, in the order
    /// ticked (first = primary); once one is ticked, only the factors the page's rules
    /// (FactorContainer.CredeVisibility) let join it stay open, up to three.
    /// </summary>
    public class CredentialOptions : StackPanel
    {
        private ObservableCollection<string> factors = new ObservableCollection<string>();

        public CredentialOptions()
        {
            // SelectedCredentials is get-only, so this single subscription covers it for the
            // control's whole life; every tick or untick rebuilds all boxes.
            SelectedCredentials.CollectionChanged += (s, e) => Refresh();
        }

        public ObservableCollection<string> SelectedCredentials { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> Factors
        {
            get { return factors; }
            set
            {
                // Null becomes an empty list, and a new factor list drops the previous selection
                // before the boxes are rebuilt.
                factors = value ?? new ObservableCollection<string>();
                SelectedCredentials.Clear();
                Refresh();
            }
        }

        private void Refresh()
        {
            List<string> joinable = new List<string>();
            // With nothing ticked or no rules set, joinable stays empty and every offered box is
            // enabled.
            if (SelectedCredentials.Count > 0 && FactorContainer.CredeVisibility != null)
            {
                FactorContainer.CredeVisibility.GetDisabledCredentials(SelectedCredentials.ToList(), out joinable);
            }
            Children.Clear();
            // Union keeps the Factors order, appends joinable names not already offered and drops
            // duplicates; NoCredential is never shown.
            foreach (string factor in factors.Union(joinable).Where(f => f != UIFactorName.NoCredential))
            {
                bool selected = SelectedCredentials.Contains(factor);
                CheckBox box = new CheckBox { Content = factor, IsChecked = selected, Margin = new Thickness(2) };
                // With Password ticked and the rules returning PIN, Password stays enabled so it
                // can be unticked, PIN is enabled because only one of three places is taken, and
                // all others are disabled. At three ticks only the ticked boxes stay enabled.
                box.IsEnabled = selected || SelectedCredentials.Count == 0 || (SelectedCredentials.Count < 3 && joinable.Contains(factor));
                box.Click += (s, e) =>
                {
                    if (box.IsChecked == true)
                    {
                        // Add appends, which records the tick order (first = primary); the change
                        // fires Refresh, which replaces this very box.
                        SelectedCredentials.Add(factor);
                    }
                    else
                    {
                        SelectedCredentials.Remove(factor);
                    }
                };
                Children.Add(box);
            }
        }
    }
}

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Pages
{
    using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Controls;

    /// <summary>
    /// The factors a credential policy page offers; the rules of the page shown last decide which
    /// factors combine.
    /// </summary>
    public class FactorContainer : UserControl
    {
        public readonly CredentialOptions availableCredentialOptions = new CredentialOptions();

        public FactorContainer()
        {
            Content = new GroupBox { Header = "Available credentials", Content = new ScrollViewer { Content = availableCredentialOptions } };
        }

        /// <summary>
        /// Static, so one rule set serves every container; Refresh reads it at each rebuild, so a
        /// new value shows at the next change.
        /// </summary>
        public static CredentialVisibility CredeVisibility { get; set; }

        public ObservableCollection<string> FactorList
        {
            get { return availableCredentialOptions.Factors; }
            set { availableCredentialOptions.Factors = value; }
        }
    }
}

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    /// <summary>
    /// The credentials a policy allows, one row each with its factors and a button removing it.
    /// </summary>
    public class AllowedCredentialContainer : UserControl
    {
        private readonly StackPanel rows = new StackPanel();
        private ObservableCollection<CredentialTuple> credentialList = new ObservableCollection<CredentialTuple>();

        public AllowedCredentialContainer()
        {
            Content = new GroupBox { Header = "Allowed credentials", Content = new ScrollViewer { Content = rows } };
            credentialList.CollectionChanged += (s, e) => Show();
        }

        public ObservableCollection<CredentialTuple> CredentialList
        {
            get { return credentialList; }
            set
            {
                credentialList = value ?? new ObservableCollection<CredentialTuple>();
                // The new collection is subscribed so that its adds and removes redraw the rows.
                credentialList.CollectionChanged += (s, e) => Show();
                Show();
            }
        }

        private void Show()
        {
            rows.Children.Clear();
            foreach (CredentialTuple credential in credentialList)
            {
                Button remove = new Button { Content = "Remove", Margin = new Thickness(2) };
                // Removing from the list fires CollectionChanged, and Show rebuilds every row.
                remove.Click += (s, e) => credentialList.Remove(credential);
                DockPanel row = new DockPanel();
                // Docked right and added first, the button leaves the rest of the row to the text
                // block, which fills it as the last child.
                DockPanel.SetDock(remove, Dock.Right);
                row.Children.Add(remove);
                row.Children.Add(new TextBlock { Text = credential.ToString(), VerticalAlignment = VerticalAlignment.Center });
                rows.Children.Add(row);
            }
        }
    }
}
