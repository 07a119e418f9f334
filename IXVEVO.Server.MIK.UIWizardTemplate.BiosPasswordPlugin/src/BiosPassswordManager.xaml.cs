using System.Collections.Generic;
using System.Windows.Controls;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin
{
    /// <summary>
    /// The BIOS password page: the devices' current password and, when the option is checked, a
    /// new password to set, change to, or the removal of the password. Each password is kept as
    /// its plain text and as the encoded form the password utility makes (through MIKCore).
    /// </summary>
    public partial class BiosPassswordManager : UserControl
    {
        private readonly MIKCore mikCore;
        // Plain text to encoded password, so the utility runs once per password typed.
        private readonly Dictionary<string, string> encodedPasswords = new Dictionary<string, string>();
        private BCUData loadedCurrentPassword;
        private BCUData loadedNewPassword;
        private BCUData loadedConfirmPassword;

        public BiosPassswordManager(MIKCore mikCore, bool isEditPolicy)
        {
            InitializeComponent();
            this.mikCore = mikCore;
        }

        /// <summary>
        /// No current password when one is set on devices that have none.
        /// </summary>
        public dynamic CurrentPasswordText
        {
            get { return (passwordOptionCB.IsChecked == true && setPassCB.IsChecked == true) ? "" : curPassBox.Password; }
            set
            {
                curPassBox.Password = value ?? "";
                Remember(curPassBox.Password, loadedCurrentPassword);
            }
        }

        /// <summary>
        /// Removing the password applies an empty one.
        /// </summary>
        public dynamic NewPasswordText
        {
            get { return remPassCB.IsChecked == true ? "" : newPassBox.Password; }
            set
            {
                newPassBox.Password = value ?? "";
                // A stored policy was confirmed when saved, so the confirmation is filled as well.
                bool confirmed = loadedConfirmPassword != null && loadedNewPassword != null && loadedConfirmPassword.propertyValue == loadedNewPassword.propertyValue;
                confirmPassBox.Password = confirmed ? newPassBox.Password : "";
                Remember(newPassBox.Password, loadedNewPassword);
            }
        }

        public dynamic CurrentPassword
        {
            get { return Encoded(CurrentPasswordText); }
            set { loadedCurrentPassword = value; }
        }

        public dynamic NewPassword
        {
            get { return Encoded(NewPasswordText); }
            set { loadedNewPassword = value; }
        }

        public dynamic ConfirmNewPassword
        {
            set { loadedConfirmPassword = value; }
        }

        /// <summary>
        /// "True" when a new password (or its removal) is applied. Setting it also selects the
        /// action the stored passwords stand for.
        /// </summary>
        public dynamic ApplyNewPassword
        {
            get { return new BCUData { propertyAccessMode = PropertyAccessMode.HP_SYSTEM_ADMIN, propertyEnforcement = true, propertyValue = (passwordOptionCB.IsChecked == true).ToString() }; }
            set
            {
                passwordOptionCB.IsChecked = ((string)value.propertyValue).Equals("True");
                if (newPassBox.Password.Length == 0)
                {
                    remPassCB.IsChecked = true;
                }
                else if (curPassBox.Password.Length == 0)
                {
                    setPassCB.IsChecked = true;
                }
                else
                {
                    changePassCB.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Warns of a policy that leaves the devices without a password or gives none for them.
        /// </summary>
        public void PreSavePolicyWarning(out string message)
        {
            message = "";
            if (passwordOptionCB.IsChecked == true && remPassCB.IsChecked == true)
            {
                message = "The BIOS password will be removed from the devices.";
            }
            else if (passwordOptionCB.IsChecked != true && curPassBox.Password.Length == 0)
            {
                message = "No current BIOS password is given: the policy is for devices without a BIOS password.";
            }
        }

        /// <summary>
        /// False, with the reason, when a password the action needs is missing, the new password
        /// and its confirmation differ, or a password cannot be encoded.
        /// </summary>
        public bool PreSavePolicyErrorCheck(out string message)
        {
            message = "";
            if (passwordOptionCB.IsChecked == true)
            {
                if (setPassCB.IsChecked != true && curPassBox.Password.Length == 0)
                {
                    message = "Enter the current BIOS password.";
                }
                else if (remPassCB.IsChecked != true && newPassBox.Password.Length == 0)
                {
                    message = "Enter the new BIOS password.";
                }
                else if (remPassCB.IsChecked != true && newPassBox.Password != confirmPassBox.Password)
                {
                    message = "The new BIOS password and its confirmation differ.";
                }
            }
            if (message.Length == 0 && (IsNotEncoded(CurrentPasswordText) || IsNotEncoded(NewPasswordText)))
            {
                message = "The BIOS password could not be encoded. Check that the BIOS Configuration Utility is installed.";
            }
            return message.Length == 0;
        }

        private bool IsNotEncoded(string password)
        {
            return password.Length > 0 && ((string)Encoded(password).propertyValue).Length == 0;
        }

        private void Remember(string password, BCUData encoded)
        {
            if (password.Length > 0 && encoded != null && !string.IsNullOrEmpty(encoded.propertyValue))
            {
                encodedPasswords[password] = encoded.propertyValue;
            }
        }

        /// <summary>
        /// The encoded password; empty for no password or when the utility fails.
        /// </summary>
        private BCUData Encoded(string password)
        {
            string encoded = "";
            if (password.Length > 0 && !encodedPasswords.TryGetValue(password, out encoded))
            {
                encoded = "";
                if (mikCore.CreateBiosPassword(password, ref encoded) == MIKResult.SUCCESS)
                {
                    encodedPasswords[password] = encoded;
                }
                else
                {
                    LogService.GetInstance().Error("Unable to encode the BIOS password.");
                    encoded = "";
                }
            }
            return new BCUData { propertyAccessMode = PropertyAccessMode.HP_SYSTEM_ADMIN, propertyEnforcement = true, propertyValue = encoded };
        }
    }
}
