/*
 * Makes a PasswordBox's text bindable through attached properties, since PasswordBox.Password is
 * not a dependency property and cannot be a binding target. Setting Attach to true subscribes to
 * PasswordChanged, which copies the box's text into the Password attached property, and a change
 * to Password from a binding writes back into the box. The private IsUpdating flag, raised around
 * that copy, stops the change callback from writing the same text back into the box it came from.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.BCU.UI
{
    public static class PasswordHelper
    {
        #region Attached Properties

        /// <summary>
        /// Defaults to empty; its change callback pushes each new value into the box.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
           DependencyProperty.RegisterAttached("Password",
           typeof(string), typeof(PasswordHelper),
            new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach",
            typeof(bool), typeof(PasswordHelper), new PropertyMetadata(false, Attach));

        private static readonly DependencyProperty IsUpdatingProperty =
           DependencyProperty.RegisterAttached("IsUpdating", typeof(bool),
           typeof(PasswordHelper));

        #endregion

        #region Public Methods
        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }
        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        #endregion

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        /// <summary>
        /// The handler is removed before the write and added back after it, so assigning
        /// passwordBox.Password does not re-enter PasswordChanged, and the handler ends up
        /// subscribed once.
        /// </summary>
        private static void OnPasswordPropertyChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            try
            {
                PasswordBox passwordBox = sender as PasswordBox;
                passwordBox.PasswordChanged -= PasswordChanged;

                // While PasswordChanged is copying from the box, IsUpdating is true and the box
                // already holds this text, so it is not assigned again.
                if (!GetIsUpdating(passwordBox))
                {
                    passwordBox.Password = (string)e.NewValue;
                }
                passwordBox.PasswordChanged += PasswordChanged;
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error("Exception caught when Password value is getting changed", ex);
            }
        }

        /// <summary>
        /// Runs when Attach changes: an old value of true removes the handler and a new value of
        /// true adds it. Senders that are not a PasswordBox are ignored.
        /// </summary>
        private static void Attach(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            try 
            {
                PasswordBox passwordBox = sender as PasswordBox;

                if (passwordBox == null)
                    return;

                if ((bool)e.OldValue)
                {
                    passwordBox.PasswordChanged -= PasswordChanged;
                }

                if ((bool)e.NewValue)
                {
                    passwordBox.PasswordChanged += PasswordChanged;
                }
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error("Exception caught while attaching event handlers to PasswordBox.", ex);
            }
        }

        /// <summary>
        /// The flag is raised only for the duration of SetPassword, whose change callback runs
        /// synchronously inside that call and reads it.
        /// </summary>
        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                PasswordBox passwordBox = sender as PasswordBox;
                SetIsUpdating(passwordBox, true);
                SetPassword(passwordBox, passwordBox.Password);
                SetIsUpdating(passwordBox, false);
            }
            catch(Exception ex)
            {
                LogService.GetInstance().Error("", ex);
            }
        }
    }
}
