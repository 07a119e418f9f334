/*
 * Shows one CredentialTuple, held in the bindable Value dependency property, and raises
 * DeleteHandler when the left mouse button is released over its close image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    /// <summary>
    /// Interaction logic for Credential.xaml
    /// </summary>
    public partial class Credential : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(CredentialTuple), typeof(Credential));

        public CredentialTuple Value
        {
            get { return (CredentialTuple)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        public event EventHandler DeleteHandler;

        public Credential()
        {
            InitializeComponent();
        }
        private void CloseImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Passes Value rather than the control as sender, so handlers receive the credential
            // itself; with no subscriber nothing is raised.
            DeleteHandler?.Invoke(Value, e);
        }
    }
}
