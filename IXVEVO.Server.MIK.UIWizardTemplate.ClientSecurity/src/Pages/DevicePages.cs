using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Controls;
using WPFUserControls.Helper;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    /// <summary>
    /// Whether the policy holds a Device Access Manager part (announced as "DAMEnable"); the box is
    /// hidden once the baseline has one.
    /// </summary>
    public class DAMPage2 : SettingsPage
    {
        private readonly CheckBox enable;

        public DAMPage2()
        {
            enable = Add(new CheckBox { IsChecked = true }, "Enable Device Access Manager");
            enable.Click += (s, e) => Notify("DAMEnable", DAMEnabled);
        }

        public bool DAMEnabled
        {
            get { return enable.IsChecked == true; }
            set { enable.IsChecked = value; }
        }

        public bool DAMCheckboxVisible
        {
            set { enable.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }

    /// <summary>
    /// Access of administrators and standard users to each hardware device class ("1" allowed, "0" denied).
    /// </summary>
    public class HardwarePage2 : SettingsPage
    {
        public HardwarePage2()
        {
            var classes = new[] { "Biometric devices", "Bluetooth", "Imaging devices", "Network adapters", "Ports (COM & LPT)" };
            var keys = new[] { "BiometricAccess", "BluetoothAccess", "ImagingDevicesAccess", "NetworkAccess", "PortsAccess" };
            for (int i = 0; i < keys.Length; i++)
            {
                AddCheck(classes[i] + " (Administrator)", FeatureType.DeviceAccess, keys[i] + "Admin", "1", "0");
                AddCheck(classes[i] + " (Standard User)", FeatureType.DeviceAccess, keys[i] + "User", "1", "0");
            }
        }
    }

    /// <summary>
    /// Access to removable storage and CD/DVD drives (a JITAccess value, stored as its number) and
    /// the minutes a just-in-time access lasts.
    /// </summary>
    public class RemovableMediaPage2 : SettingsPage
    {
        public RemovableMediaPage2()
        {
            Dictionary<string, string> access = new[] { JITAccess.Disabled, JITAccess.Enabled, JITAccess.ReadOnly, JITAccess.JustInTime }
                .ToDictionary(a => ((int)a).ToString(), a => a.GetDescriptionString());
            foreach (var media in new[] { Tuple.Create("Removable Storage (e.g. USB drive)", "RemovableStorageAccess", "RemovableStorageJitaDuration"), Tuple.Create("CD/DVD-ROM Drive", "CdDvdAccess", "CdDvdJitaDuration") })
            {
                foreach (var user in new[] { Tuple.Create("Administrator", "Admin"), Tuple.Create("Standard User", "User") })
                {
                    AddChoice(string.Format("{0} ({1})", media.Item1, user.Item1), FeatureType.DeviceAccess, media.Item2 + user.Item2, access);
                    AddText("Just-in-time access (minutes)", FeatureType.DeviceAccess, media.Item3 + user.Item2);
                }
            }
        }
    }
}
