namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    using IXVEVO.Server.MIK.SDKCore;
    using IXVEVO.Server.MIK.UI.Templates.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PlatformRecovery.xaml
    /// </summary>
    public partial class PlatformRecovery : UserControl, ITabbedPluginPage
    {
        /// <summary>
        /// These are the stored flag values. They differ from the "Enabled" and "Disabled" captions
        /// the handlers show.
        /// </summary>
        private const string ENABLED = "Enable";
        private const string DISABLED = "Disable";

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformRecovery"/> class.
        /// </summary>
        public PlatformRecovery()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the Platform Recovery value
        /// </summary>
        public string PlatformRecoveryVal
        {
            get
            {
                // A null IsChecked counts as disabled.
                return plateformRecCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                // Only the exact, case-sensitive "Enable" checks the box; null or any other text
                // unchecks it.
                if (ENABLED.Equals(value))
                {
                    plateformRecCB.IsChecked = true;
                }
                else
                {
                    plateformRecCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Schedule Platform Recovery value
        /// </summary>
        private string SchPlatformRecoveryVal
        {
            get
            {
                return schedPlatRecCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (ENABLED.Equals(value))
                {
                    schedPlatRecCB.IsChecked = true;
                }
                else
                {
                    schedPlatRecCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Secure Erase value
        /// </summary>
        private string SecureEraseVal
        {
            get
            {
                return secureEraseCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (ENABLED.Equals(value))
                {
                    secureEraseCB.IsChecked = true;
                }
                else
                {
                    secureEraseCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Image Download value
        /// </summary>
        public string ImageDownloadVal
        {
            get
            {
                return chkImageDownload.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (ENABLED.Equals(value))
                {
                    chkImageDownload.IsChecked = true;
                }
                else
                {
                    chkImageDownload.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Sun Day value
        /// </summary>
        private string SchSunDayVal
        {
            get
            {
                return sunCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                // value.Equals throws on null, but these day setters only receive ENABLED or
                // DISABLED here.
                if (value.Equals(ENABLED))
                {
                    sunCB.IsChecked = true;
                }
                else
                {
                    sunCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Mon Day value
        /// </summary>
        private string SchMonDayVal
        {
            get
            {
                return monCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    monCB.IsChecked = true;
                }
                else
                {
                    monCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Tue Day value
        /// </summary>
        private string SchTueDayVal
        {
            get
            {
                return tueCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    tueCB.IsChecked = true;
                }
                else
                {
                    tueCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Wed Day value
        /// </summary>
        private string SchWedDayVal
        {
            get
            {
                return wedCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    wedCB.IsChecked = true;
                }
                else
                {
                    wedCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Thur Day value
        /// </summary>
        private string SchThuDayVal
        {
            get
            {
                return thuCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    thuCB.IsChecked = true;
                }
                else
                {
                    thuCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Fri Day value
        /// </summary>
        private string SchFriDayVal
        {
            get
            {
                return friCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    friCB.IsChecked = true;
                }
                else
                {
                    friCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Sat Day value
        /// </summary>
        private string SchSatDayVal
        {
            get
            {
                return satCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    satCB.IsChecked = true;
                }
                else
                {
                    satCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Download Sun Day value
        /// </summary>
        private string ImageDownloadSunDayVal
        {
            get
            {
                return cbSun.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    cbSun.IsChecked = true;
                }
                else
                {
                    cbSun.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Download Mon Day value
        /// </summary>
        private string ImageDownloadMonDayVal
        {
            get
            {
                return cbMon.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    cbMon.IsChecked = true;
                }
                else
                {
                    cbMon.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Download Tue Day value
        /// </summary>
        private string ImageDownloadTueDayVal
        {
            get
            {
                return cbTue.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    cbTue.IsChecked = true;
                }
                else
                {
                    cbTue.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Download Wed Day value
        /// </summary>
        private string ImageDownloadWedDayVal
        {
            get
            {
                return cbWed.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    cbWed.IsChecked = true;
                }
                else
                {
                    cbWed.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Download Thur Day value
        /// </summary>
        private string ImageDownloadThuDayVal
        {
            get
            {
                return cbThu.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    cbThu.IsChecked = true;
                }
                else
                {
                    cbThu.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Download Fri Day value
        /// </summary>
        private string ImageDownloadFriDayVal
        {
            get
            {
                return cbFri.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    cbFri.IsChecked = true;
                }
                else
                {
                    cbFri.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Select Download Sat Day value
        /// </summary>
        private string ImageDownloadSatDayVal
        {
            get
            {
                return cbSat.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    cbSat.IsChecked = true;
                }
                else
                {
                    cbSat.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the schedule days val.
        /// </summary>
        private string SchAllDayVal
        {
            get
            {
                return selectAlldaysCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    selectAlldaysCB.IsChecked = true;
                }
                else
                {
                    selectAlldaysCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the schedule days val.
        /// </summary>
        private string OSImageDownloadSchAllDay
        {
            get
            {
                return cbSelectAllDays.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (value.Equals(ENABLED))
                {
                    cbSelectAllDays.IsChecked = true;
                }
                else
                {
                    cbSelectAllDays.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the hour val
        /// </summary>
        private string SchHourVal
        {
            get
            {
                // "00.##" on an integer pads to two digits, so 7 becomes "07" and 23 stays "23".
                // Value.Value throws InvalidOperationException if the picker is empty; the XAML
                // starts it at 00:00.
                return schdTime.Value.Value.Hour.ToString("00.##");
            }

            set
            {
                // Only the time of day is read back; the date part is today's. Non-numeric text
                // throws FormatException, and an hour outside 0 to 23 throws
                // ArgumentOutOfRangeException. The current minute is kept.
                schdTime.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(value), schdTime.Value.Value.Minute, 0);
            }
        }

        /// <summary>
        /// Gets or sets the min val
        /// </summary>
        private string SchMinVal
        {
            get
            {
                return schdTime.Value.Value.Minute.ToString("00.##");
            }

            set
            {
                // A minute outside 0 to 59 throws ArgumentOutOfRangeException. The current hour is
                // kept.
                schdTime.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, schdTime.Value.Value.Hour, int.Parse(value), 0);
            }
        }

        /// <summary>
        /// Gets or sets the Image Download Schedule Time
        /// </summary>
        private string ImageDownloadTimeVal
        {
            get
            {
                // The time is saved as hours and minutes, so 7:05 becomes "07:05".
                return schduleTime.Value.Value.Hour.ToString("00.##") + ":" +
                  schduleTime.Value.Value.Minute.ToString("00.##");
            }

            set
            {
                // Convert.ToDateTime parses with the current culture. Any date or seconds in the
                // text are dropped.
                DateTime imgSchTime = Convert.ToDateTime(value);
                schduleTime.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, imgSchTime.Hour, imgSchTime.Minute, 0);
            }
        }

        /// <summary>
        /// Gets or sets the schedule selected days.
        /// </summary>
        private string SelectedDays
        {
            get
            {
                try
                {
                    // Day bits are Sunday 1, Monday 2, Tuesday 4, Wednesday 8, Thursday 16, Friday
                    // 32 and Saturday 64. Monday, Wednesday and Friday give 2 + 8 + 32 = 42, every
                    // day gives 127, and no day gives "0".
                    UInt16 selDays = 0;

                    if (SchMonDayVal.Equals(ENABLED))
                    {
                        selDays = (ushort)(selDays | 2);
                    }

                    if (SchTueDayVal.Equals(ENABLED))
                    {
                        selDays = (ushort)(selDays | 4);
                    }

                    if (SchWedDayVal.Equals(ENABLED))
                    {
                        selDays = (ushort)(selDays | 8);
                    }

                    if (SchThuDayVal.Equals(ENABLED))
                    {
                        selDays = (ushort)(selDays | 16);
                    }

                    if (SchFriDayVal.Equals(ENABLED))
                    {
                        selDays = (ushort)(selDays | 32);
                    }

                    if (SchSatDayVal.Equals(ENABLED))
                    {
                        selDays = (ushort)(selDays | 64);
                    }

                    if (SchSunDayVal.Equals(ENABLED))
                    {
                        selDays = (ushort)(selDays | 1);
                    }

                    return selDays.ToString();
                }
                catch
                {
                    return "";
                }
            }

            set
            {
                try
                {
                    // This uses the same bit layout as the getter. Text that is not a number, or a
                    // number above 65535, throws here, and the empty catch then leaves every box
                    // as it was. Bits above 64 are ignored, so 128 selects no day.
                    UInt16 selDays = Convert.ToUInt16(value);
                    int isallSelected = 0;
                    // All Days is cleared before the days are set, so its Unchecked handler
                    // cannot wipe the days applied below.
                    SchAllDayVal = DISABLED;

                    if ((selDays & 2) != 0)
                    {
                        SchMonDayVal = ENABLED;
                        isallSelected++;
                    }
                    else
                    {
                        SchMonDayVal = DISABLED;
                    }

                    if ((selDays & 4) != 0)
                    {
                        SchTueDayVal = ENABLED;
                        isallSelected++;
                    }
                    else
                    {
                        SchTueDayVal = DISABLED;
                    }

                    if ((selDays & 8) != 0)
                    {
                        SchWedDayVal = ENABLED;
                        isallSelected++;
                    }
                    else
                    {
                        SchWedDayVal = DISABLED;
                    }

                    if ((selDays & 16) != 0)
                    {
                        SchThuDayVal = ENABLED;
                        isallSelected++;
                    }
                    else
                    {
                        SchThuDayVal = DISABLED;
                    }

                    if ((selDays & 32) != 0)
                    {
                        SchFriDayVal = ENABLED;
                        isallSelected++;
                    }
                    else
                    {
                        SchFriDayVal = DISABLED;
                    }

                    if ((selDays & 64) != 0)
                    {
                        SchSatDayVal = ENABLED;
                        isallSelected++;
                    }
                    else
                    {
                        SchSatDayVal = DISABLED;
                    }

                    if ((selDays & 1) != 0)
                    {
                        SchSunDayVal = ENABLED;
                        isallSelected++;
                    }
                    else
                    {
                        SchSunDayVal = DISABLED;
                    }

                    // The all-days box is checked only after the seven days. When it changes to
                    // checked, its handler re-checks every day and disables them, so 127 loads as
                    // a locked full week.
                    if (7 == isallSelected)
                    {
                        SchAllDayVal = ENABLED;
                    }
                    else
                    {
                        SchAllDayVal = DISABLED;
                    }

                    // The combo text is not bound to the day boxes, so it is refreshed here.
                    UpdateScheduledSureRecover();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Gets or sets the image download Selected Days.
        /// </summary>
        private string ImageDownloadSelectedDays
        {
            get
            {
                // Captions from the XAML are what get stored. Renaming a check box changes the
                // saved text and stops values saved under the old caption from matching.
                string selectedDays = string.Empty;

                if (ImageDownloadMonDayVal.Equals(ENABLED))
                {
                    selectedDays += cbMon.Content.ToString();
                }

                if (ImageDownloadTueDayVal.Equals(ENABLED))
                {
                    selectedDays += ",";
                    selectedDays += cbTue.Content.ToString();
                }

                if (ImageDownloadWedDayVal.Equals(ENABLED))
                {
                    selectedDays += ",";
                    selectedDays += cbWed.Content.ToString();
                }

                if (ImageDownloadThuDayVal.Equals(ENABLED))
                {
                    selectedDays += ",";
                    selectedDays += cbThu.Content.ToString();
                }

                if (ImageDownloadFriDayVal.Equals(ENABLED))
                {
                    selectedDays += ",";
                    selectedDays += cbFri.Content.ToString();
                }

                if (ImageDownloadSatDayVal.Equals(ENABLED))
                {
                    selectedDays += ",";
                    selectedDays += cbSat.Content.ToString();
                }

                if (ImageDownloadSunDayVal.Equals(ENABLED))
                {
                    selectedDays += ",";
                    selectedDays += cbSun.Content.ToString();
                }

                // Days are joined Monday to Sunday. When Monday is off the text starts with a
                // comma, which is trimmed: Tuesday and Sunday give ",Tuesday,Sunday", saved as
                // "Tuesday,Sunday". No days give "".
                return selectedDays.TrimStart(',');
            }

            set
            {
                int isallSelected = 0;
                // All Days is cleared before the days are set, so its Unchecked handler
                // cannot wipe the days applied below.
                OSImageDownloadSchAllDay = DISABLED;
                // Each token must equal a check box caption exactly: case-sensitive and untrimmed,
                // so in "Monday, Friday" the second token does not match. An empty value splits
                // into one empty token, which matches nothing and clears every box.
                string[] strSplit = Regex.Split(value, ",");

                foreach (string day in strSplit)
                {
                    // string.Equals(object) is true only when Content is a string with the same
                    // characters.
                    if (day.Equals(cbMon.Content))
                    {
                        ImageDownloadMonDayVal = ENABLED;
                        isallSelected++;
                    }
                    else if (isallSelected == 0)
                    {
                        ImageDownloadMonDayVal = DISABLED;
                    }

                    if (day.Equals(cbTue.Content))
                    {
                        ImageDownloadTueDayVal = ENABLED;
                        isallSelected++;
                    }
                    else if (isallSelected == 0)
                    {
                        ImageDownloadTueDayVal = DISABLED;
                    }

                    if (day.Equals(cbWed.Content))
                    {
                        ImageDownloadWedDayVal = ENABLED;
                        isallSelected++;
                    }
                    else if (isallSelected == 0)
                    {
                        ImageDownloadWedDayVal = DISABLED;
                    }

                    if (day.Equals(cbThu.Content))
                    {
                        ImageDownloadThuDayVal = ENABLED;
                        isallSelected++;
                    }
                    else if (isallSelected == 0)
                    {
                        ImageDownloadThuDayVal = DISABLED;
                    }

                    if (day.Equals(cbFri.Content))
                    {
                        ImageDownloadFriDayVal = ENABLED;
                        isallSelected++;
                    }
                    else if (isallSelected == 0)
                    {
                        ImageDownloadFriDayVal = DISABLED;
                    }

                    if (day.Equals(cbSat.Content))
                    {
                        ImageDownloadSatDayVal = ENABLED;
                        isallSelected++;
                    }
                    else if (isallSelected == 0)
                    {
                        ImageDownloadSatDayVal = DISABLED;
                    }

                    if (day.Equals(cbSun.Content))
                    {
                        ImageDownloadSunDayVal = ENABLED;
                        isallSelected++;
                    }
                    else if (isallSelected == 0)
                    {
                        ImageDownloadSunDayVal = DISABLED;
                    }
                }

                // Seven matches check All Days, whose handler re-checks and locks every download
                // day.
                if (7 == isallSelected)
                {
                    OSImageDownloadSchAllDay = ENABLED;
                }
                else
                {
                    OSImageDownloadSchAllDay = DISABLED;
                }

                UpdateImageDownloadSelectDaysCombo();
            }
        }

        /// <summary>
        /// Gets or sets the recovery image URl option
        /// </summary>
        public PRRecoveryImageLocation RecoveryImageURLOption
        {
            get
            {
                // Any state other than the online radio being checked is reported as CSP.
                return ImageFromHPRB.IsChecked.Value ? PRRecoveryImageLocation.HP_ONLINE : PRRecoveryImageLocation.CSP;
            }

            set
            {
                // Any value other than HP_ONLINE selects the custom radio, and the shared
                // GroupName unchecks the other. Checked fires only on a change, so re-selecting
                // the current option runs no handler.
                if (value == PRRecoveryImageLocation.HP_ONLINE)
                {
                    ImageFromHPRB.IsChecked = true;
                }
                else
                {
                    CustomSelRB.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the recovery agent image URl option
        /// </summary>
        public PRAgentRecoveryImageLocation AgentRecoveryImageURLOption
        {
            get
            {
                return RecoveryAgentFromHPRB.IsChecked.Value ? PRAgentRecoveryImageLocation.HP_ONLINE : PRAgentRecoveryImageLocation.CSP;
            }

            set
            {
                if (value == PRAgentRecoveryImageLocation.HP_ONLINE)
                {
                    RecoveryAgentFromHPRB.IsChecked = true;
                }
                else
                {
                    RecoveryAgentCustomSelRB.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Platform Driver value
        /// </summary>
        private string PlatformDriver
        {
            get
            {
                return driversCB.IsChecked == true ? ENABLED : DISABLED;
            }

            set
            {
                if (ENABLED.Equals(value))
                {
                    driversCB.IsChecked = true;
                }
                else
                {
                    driversCB.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Custom URL number
        /// </summary>
        private string CustomURL
        {
            get
            {
                return customURLLoc.Text;
            }

            set
            {
                customURLLoc.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the Custom Key number
        /// </summary>
        private string CustomKey
        {
            get
            {
                return customKeyTB.Text;
            }

            set
            {
                customKeyTB.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the User Name
        /// </summary>
        private string UserName
        {
            get
            {
                return userNameTB.Text;
            }

            set
            {
                userNameTB.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the Password
        /// </summary>
        private string Password
        {
            get
            {
                return passwordBox.Password;
            }

            set
            {
                passwordBox.Password = value;
            }
        }

        /// <summary>
        /// Gets or sets the Agent Custom URL number
        /// </summary>
        private string AgentCustomURL
        {
            get
            {
                return customAgentURLLoc.Text;
            }

            set
            {
                customAgentURLLoc.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the Agent Custom Key number
        /// </summary>
        private string AgentCustomKey
        {
            get
            {
                return customAgentKeyTB.Text;
            }

            set
            {
                customAgentKeyTB.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the Agent User Name
        /// </summary>
        private string AgentUserName
        {
            get
            {
                return tbAgentUserName.Text;
            }

            set
            {
                tbAgentUserName.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the Agent Password
        /// </summary>
        private string AgentPassword
        {
            get
            {
                return tbAgentPasswordBox.Password;
            }

            set
            {
                tbAgentPasswordBox.Password = value;
            }
        }

        /// <summary>
        /// Validate the URL and key text values
        /// </summary>
        public bool IsCustomRevoveryImageLocationValid
        {
            get
            {
                // Only emptiness is tested. Whitespace passes, and the URL form is not checked.
                if (customURLLoc.Text == "" || customKeyTB.Text == "")
                {
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Valdiate for the key text
        /// </summary>
        public bool IsCustomRecoveryVerificationKey
        {
            get
            {
                // The key counts as valid when the parsed key yields a non-null modulus. An
                // exception from keyFactory or modulus reaches the caller.
                var k = RsaKeyHelper.keyFactory(CustomKey);
                var m = k.modulus();

                if (m == null)
                    return false;
                else return true;
            }
        }

        /// <summary>
        /// Validate the URL and key text Agent values
        /// </summary>
        public bool IsCustomAgentRevoveryImageLocationValid
        {
            get
            {
                if (customAgentURLLoc.Text == "" || customAgentKeyTB.Text == "")
                {
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Valdiate for the Agent Custom Key text
        /// </summary>
        public bool IsCustomAgentRecoveryVerificationKey
        {
            get
            {
                var k = RsaKeyHelper.keyFactory(AgentCustomKey);
                var m = k.modulus();

                if (m == null)
                    return false;
                else return true;
            }
        }

        /// <summary>
        /// Handles the Checked event of the ImageFromHPRB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ImageFromHPRB_Checked(object sender, RoutedEventArgs e)
        {
            // ImageFromHPRB is checked in XAML, so this handler runs during InitializeComponent,
            // before recoveryDetailsGrid and driversCB exist. The empty catch absorbs the
            // resulting NullReferenceException, and UserControl_Loaded applies the visibility
            // afterwards.
            try
            {
                recoveryDetailsGrid.Visibility = Visibility.Collapsed;
                driversCB.IsEnabled = true;
                driversCB.IsChecked = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles the Checked event of the CustomSelRB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CustomSelRB_Checked(object sender, RoutedEventArgs e)
        {
            // A custom image source turns the platform driver option off and locks it; only the
            // online source allows it.
            try
            {
                recoveryDetailsGrid.Visibility = Visibility.Visible;
                driversCB.IsEnabled = false;
                driversCB.IsChecked = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles the Checked event of the schedPlatRecCB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void schedPlatRecCB_Checked(object sender, RoutedEventArgs e)
        {
            schedPlatRecCB.Content = "Enabled";
            // Auto shows the frequency row again; a height of 0 hides it without touching the day
            // boxes or time.
            SelectFreqRow.Height = GridLength.Auto;
        }

        /// <summary>
        /// Handles the checked event of the platformRecCB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void plateformRecCB_Checked(object sender, RoutedEventArgs e)
        {
            plateformRecCB.Content = "Enabled";

            // plateformRecCB is checked in XAML, so this handler runs during InitializeComponent
            // before the controls declared after it exist. The null checks skip these steps on
            // that first call.
            if (schedPlatRecCB != null)
            {
                schedPlatRecCB.IsEnabled = true;
                CustomSelRB.IsEnabled = true;
                ImageFromHPRB.IsEnabled = true;
                driversCB.IsEnabled = true;
                label2_Copy21.IsEnabled = true;
                chkImageDownload.IsEnabled = true;
                labelImageDownload.IsEnabled = true;
                RecoveryAgentFromHPRB.IsEnabled = true;
                RecoveryAgentCustomSelRB.IsEnabled = true;
                labelRecoveryAgent.IsEnabled = true;
                label2_Copy.IsEnabled = true;
            }

            // Re-enabling platform recovery always turns secure erase back on, whatever its
            // previous state.
            if (secureEraseCB != null)
            {
                secureEraseCB.IsEnabled = true;
                secureEraseCB.IsChecked = true;
            }
        }

        /// <summary>
        /// Handles the Unchecked event of the platformRecCB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void plateformRecCB_Unchecked(object sender, RoutedEventArgs e)
        {
            plateformRecCB.Content = "Disabled";
            // Scheduled recovery cannot stay on while platform recovery is off.
            schedPlatRecCB.IsChecked = false;

            if (plateformRecCB.IsChecked.Equals(false) && schedPlatRecCB.IsChecked.Equals(false))
            {
                schedPlatRecCB.IsEnabled = false;
                CustomSelRB.IsEnabled = false;
                ImageFromHPRB.IsEnabled = false;
                label2_Copy21.IsEnabled = false;
                // Both sources revert to online, and the image key, user name and password are
                // cleared. The image URL and the agent fields keep their text.
                ImageFromHPRB.IsChecked = true;
                driversCB.IsEnabled = false;
                driversCB.IsChecked = false;
                customKeyTB.Text = "";
                userNameTB.Text = "";
                passwordBox.Password = "";
                labelImageDownload.IsEnabled = false;
                chkImageDownload.IsChecked = false;
                chkImageDownload.IsEnabled = false;
                RecoveryAgentCustomSelRB.IsEnabled = false;
                RecoveryAgentFromHPRB.IsEnabled = false;
                labelRecoveryAgent.IsEnabled = false;
                label2_Copy.IsEnabled = false;
                RecoveryAgentFromHPRB.IsChecked = true;
            }

            if (secureEraseCB != null)
            {
                secureEraseCB.IsChecked = false;
                secureEraseCB.IsEnabled = false;
            }
        }

        /// <summary>
        /// Handles the Unchecked event of the schedPlatRecCB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void schedPlatRecCB_Unchecked(object sender, RoutedEventArgs e)
        {
            schedPlatRecCB.Content = "Disabled";
            SelectFreqRow.Height = new GridLength(0);
        }

        /// <summary>
        /// Handles the Click event of the browseButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            // The field is cleared before the dialog opens, so cancelling leaves it empty. Only
            // the chosen file path is stored, not the file contents.
            customKeyTB.Text = "";
            System.Windows.Forms.OpenFileDialog browse = new System.Windows.Forms.OpenFileDialog();
            // Text before the bar is the caption; after it come the semicolon-separated patterns.
            browse.Filter = "Certificate Files(*.pfx, *.pem, *.crt, *.cer) | *.pfx;*.pem;*.crt;*.cer";
            System.Windows.Forms.DialogResult dr = browse.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                customKeyTB.Text = browse.FileName;
            }
        }

        /// <summary>
        /// Handles the checked event of the selectAlldaysCB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void selectAlldaysCB_Checked(object sender, RoutedEventArgs e)
        {
            monCB.IsChecked = true;
            tueCB.IsChecked = true;
            wedCB.IsChecked = true;
            thuCB.IsChecked = true;
            friCB.IsChecked = true;
            satCB.IsChecked = true;
            sunCB.IsChecked = true;
            // Individual days are locked while All Days is checked.
            monCB.IsEnabled = false;
            tueCB.IsEnabled = false;
            wedCB.IsEnabled = false;
            thuCB.IsEnabled = false;
            friCB.IsEnabled = false;
            satCB.IsEnabled = false;
            sunCB.IsEnabled = false;
        }

        /// <summary>
        /// Handles the unchecked event of the selectAlldaysCB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void selectAlldaysCB_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking All Days clears every day rather than restoring the earlier choice.
            monCB.IsChecked = false;
            tueCB.IsChecked = false;
            wedCB.IsChecked = false;
            thuCB.IsChecked = false;
            friCB.IsChecked = false;
            satCB.IsChecked = false;
            sunCB.IsChecked = false;
            monCB.IsEnabled = true;
            tueCB.IsEnabled = true;
            wedCB.IsEnabled = true;
            thuCB.IsEnabled = true;
            friCB.IsEnabled = true;
            satCB.IsEnabled = true;
            sunCB.IsEnabled = true;
        }

        /// <summary>
        /// Handles the SelectionChanged event of the selectDaysComboBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void selectDaysComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The items are check boxes. After any selection, the editable text is reset to the
            // day summary.
            UpdateScheduledSureRecover();
        }

        /// <summary>
        /// Updates the scheduled sure recover.
        /// </summary>
        private void UpdateScheduledSureRecover()
        {
            if (monCB.IsChecked == true || tueCB.IsChecked == true || wedCB.IsChecked == true ||
                thuCB.IsChecked == true || friCB.IsChecked == true || satCB.IsChecked == true || sunCB.IsChecked == true)
            {
                selectDaysComboBox.Text = "Days Selected";
            }
            else
            {
                // This matches the XAML initial Text of the combo.
                selectDaysComboBox.Text = "None";
            }
        }

        /// <summary>
        /// Handles the DropDownClosed event of the selectDaysComboBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void selectDaysComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // The summary is refreshed once the list closes, after the user has toggled days.
            UpdateScheduledSureRecover();
        }

        /// <summary>
        /// Handles the Load Event of the UserControl_Loaded
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // schedPlatRecCB starts unchecked in XAML, so its Unchecked handler never ran.
                // Without this, the frequency row would still show at its XAML Auto height.
                if (schedPlatRecCB.IsChecked == false)
                    SelectFreqRow.Height = new GridLength(0);
                // The radio handlers may have run before these grids existed, so visibility is
                // reapplied here from the current selection.
                if (ImageFromHPRB.IsChecked == true)
                {
                    recoveryDetailsGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    recoveryDetailsGrid.Visibility = Visibility.Visible;
                }
                recoveryAgentDetailsGrid.Visibility = (RecoveryAgentFromHPRB.IsChecked == true) ? Visibility.Collapsed : Visibility.Visible;
            }
            catch
            {
            }
        }

        #region ITabbedPluginPage methods

        /// <summary>
        /// Takes the data from the passed in PluginInformationManager and uses it to populate the UI of the object implmenting this method
        /// </summary>
        /// <param name="pluginInfoManager">the object containing all the information settings</param>
        void ITabbedPluginPage.PopulateUIFromPluginDictionary(IPluginInformationManager pluginInfoManager)
        {
            // Dictionary<string, dynamic> and Dictionary<string, object> are the same runtime
            // type. Through dynamic, the stored values go straight into the string properties
            // below. Keys read without ContainsKey throw KeyNotFoundException when absent.
            Dictionary<string, dynamic> info = pluginInfoManager[FeatureType.ClientSecureImageRecovery];

            // PlatformRecovery is loaded first. Toggling plateformRecCB runs handlers that reset
            // the schedule box, secure erase, the image key, user name and password, the image
            // download box and both source radios. Every assignment below must land after those
            // resets, or the saved values would be overwritten.
            PlatformRecoveryVal = info["PlatformRecovery"];
            // Unchecking platform recovery forces the schedule box off, so the saved schedule
            // value is applied after PlatformRecovery.
            SchPlatformRecoveryVal = info["SchedulePlatformRecovery"];
            // ToString accepts the day mask whether it was stored as a number or as text.
            SelectedDays = info["DayOfTheWeek"].ToString();
            // Hour is applied before Minute. Each setter keeps the other part from the picker, so
            // the pair ends as the saved time.
            SchHourVal = info["Hour"];
            SchMinVal = info["Minute"];
            // Checking plateformRecCB forces secure erase on and unchecking forces it off, so the
            // saved value is applied after PlatformRecovery.
            SecureEraseVal = info["SecureErase"];
            // Unchecking platform recovery clears and disables chkImageDownload. Checking
            // chkImageDownload with no download day chosen selects Monday before the saved days
            // are applied.
            ImageDownloadVal = info["ScheduleImageDownload"];

            // Without ImageDownloadDays, the download day boxes keep their current state.
            if (info.ContainsKey("ImageDownloadDays"))
            {
                ImageDownloadSelectedDays = info["ImageDownloadDays"];
            }

            ImageDownloadTimeVal = info["ImageDownloadTime"];
            // The location arrives either as its enum name in a string or as the enum value
            // itself, which is what the save method writes. Enum.Parse is case-sensitive and
            // throws ArgumentException on an unknown name.
            RecoveryImageURLOption = info["RecoveryImageLocation"] is string ? (PRRecoveryImageLocation)Enum.Parse(typeof(PRRecoveryImageLocation), info["RecoveryImageLocation"]) : info["RecoveryImageLocation"];
            // Optional keys fall back to an empty string when absent.
            CustomURL = info.ContainsKey("CustomRecoveryLocation") ? info["CustomRecoveryLocation"] : "";
            CustomKey = info.ContainsKey("CustomKeyForRecoveryPath") ? info["CustomKeyForRecoveryPath"] : "";
            UserName = info.ContainsKey("Username") ? info["Username"] : "";
            Password = info.ContainsKey("Password") ? info["Password"] : "";
            // The same string-or-enum rule applies here. Changing the agent radio shows or hides
            // the agent details grid.
            AgentRecoveryImageURLOption = info["RecoveryAgentImageLocation"] is string ? (PRAgentRecoveryImageLocation)Enum.Parse(typeof(PRAgentRecoveryImageLocation), info["RecoveryAgentImageLocation"]) : info["RecoveryAgentImageLocation"];
            AgentCustomURL = info.ContainsKey("CustomAgentRecoveryLocation") ? info["CustomAgentRecoveryLocation"] : "";
            AgentCustomKey = info.ContainsKey("CustomAgentKeyForRecoveryPath") ? info["CustomAgentKeyForRecoveryPath"] : "";
            AgentUserName = info.ContainsKey("AgentUsername") ? info["AgentUsername"] : "";
            AgentPassword = info.ContainsKey("AgentPassword") ? info["AgentPassword"] : "";
            // PlatformDriver is applied last. Selecting a recovery image source above runs a radio
            // handler that forces driversCB on or off, and the saved value has to override that.
            PlatformDriver = info["PlatformDriver"];
        }

        /// <summary>
        /// Takes the UI's information and populates the plugin dictionary with the values.
        /// </summary>
        /// <param name="pluginInfoManager">the object containing all the information settings</param>
        void ITabbedPluginPage.PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInfoManager)
        {
            // Both location options are written as enum values, not names; the load method accepts
            // either form.
            Dictionary<string, object> info = pluginInfoManager[FeatureType.ClientSecureImageRecovery];

            info["PlatformRecovery"] = PlatformRecoveryVal;
            info["SchedulePlatformRecovery"] = SchPlatformRecoveryVal;
            // Recovery days are saved as the bitmask text and download days as a comma list of
            // captions. The two formats are not interchangeable.
            info["DayOfTheWeek"] = SelectedDays;
            info["Hour"] = SchHourVal;
            info["Minute"] = SchMinVal;
            info["RecoveryImageLocation"] = RecoveryImageURLOption;
            info["CustomRecoveryLocation"] = CustomURL;
            info["CustomKeyForRecoveryPath"] = CustomKey;
            info["Username"] = UserName;
            info["Password"] = Password;
            info["PlatformDriver"] = PlatformDriver;
            info["RecoveryAgentImageLocation"] = AgentRecoveryImageURLOption;
            info["CustomAgentRecoveryLocation"] = AgentCustomURL;
            info["CustomAgentKeyForRecoveryPath"] = AgentCustomKey;
            info["AgentUsername"] = AgentUserName;
            info["AgentPassword"] = AgentPassword;
            info["ScheduleImageDownload"] = ImageDownloadVal;
            info["ImageDownloadDays"] = ImageDownloadSelectedDays;
            info["ImageDownloadTime"] = ImageDownloadTimeVal;
            info["SecureErase"] = SecureEraseVal;

        }

        /// <summary>
        /// Handles the Checked event of the chkImageDownload control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void chkImageDownload_Checked(object sender, RoutedEventArgs e)
        {
            // This caption comes from resources, unlike the literal captions on the other check
            // boxes.
            chkImageDownload.Content = Properties.Resources.chkBox_Enabled;
            labelImageDownload.IsEnabled = true;
            labelOSImageUpdates.IsEnabled = true;
            cbSelectAllDays.IsEnabled = true;
            grpImageDownload.IsEnabled = true;

            // Turning on downloads with no day chosen selects Monday, so the download schedule
            // does not start out empty.
            if (cbSelectDays.Text.Equals("None"))
            {
                cbMon.IsChecked = true;
                UpdateImageDownloadSelectDaysCombo();
            }
        }

        /// <summary>
        /// Handles the Unchecked event of the chkImageDownload control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void chkImageDownload_Unchecked(object sender, RoutedEventArgs e)
        {
            chkImageDownload.Content = Properties.Resources.chkBox_Disabled;
            labelOSImageUpdates.IsEnabled = false;
            grpImageDownload.IsEnabled = false;
        }

        /// <summary>
        /// Handles the SelectionChanged event of the cbSelectDays control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void cbSelectDays_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateImageDownloadSelectDaysCombo();

            // A download schedule left with no days turns image download off. The comparison
            // depends on the exact "None" text written by UpdateImageDownloadSelectDaysCombo.
            if (cbSelectDays.Text.Equals("None"))
            {
                chkImageDownload.IsChecked = false;
            }
        }

        /// <summary>
        /// Updates the image download select days combo.
        /// </summary>
        private void UpdateImageDownloadSelectDaysCombo()
        {
            if (cbMon.IsChecked == true || cbTue.IsChecked == true || cbWed.IsChecked == true ||
                cbThu.IsChecked == true || cbFri.IsChecked == true || cbSat.IsChecked == true || cbSun.IsChecked == true)
            {
                cbSelectDays.Text = "Days Selected";
            }
            else
            {
                // Other handlers compare against this exact text, and the XAML initial Text uses
                // the same word.
                cbSelectDays.Text = "None";
            }
        }

        /// <summary>
        /// Handles the DropDownClosed event of the cbSelectDays control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void cbSelectDays_DropDownClosed(object sender, EventArgs e)
        {
            UpdateImageDownloadSelectDaysCombo();

            // After the list closes, an empty day choice turns image download off.
            if (cbSelectDays.Text.Equals("None"))
            {
                chkImageDownload.IsChecked = false;
            }
        }

        /// <summary>
        /// Handles the checked event of the cbSelectAllDays control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void cbSelectAllDays_Checked(object sender, RoutedEventArgs e)
        {
            cbMon.IsChecked = true;
            cbTue.IsChecked = true;
            cbWed.IsChecked = true;
            cbThu.IsChecked = true;
            cbFri.IsChecked = true;
            cbSat.IsChecked = true;
            cbSun.IsChecked = true;
            // Download days are locked while All Days is checked.
            cbMon.IsEnabled = false;
            cbTue.IsEnabled = false;
            cbWed.IsEnabled = false;
            cbThu.IsEnabled = false;
            cbFri.IsEnabled = false;
            cbSat.IsEnabled = false;
            cbSun.IsEnabled = false;
        }

        /// <summary>
        /// Handles the unchecked event of the cbSelectAllDays control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void cbSelectAllDays_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking All Days clears every download day.
            cbMon.IsChecked = false;
            cbTue.IsChecked = false;
            cbWed.IsChecked = false;
            cbThu.IsChecked = false;
            cbFri.IsChecked = false;
            cbSat.IsChecked = false;
            cbSun.IsChecked = false;
            cbMon.IsEnabled = true;
            cbTue.IsEnabled = true;
            cbWed.IsEnabled = true;
            cbThu.IsEnabled = true;
            cbFri.IsEnabled = true;
            cbSat.IsEnabled = true;
            cbSun.IsEnabled = true;
        }

        /// <summary>
        /// Handles the Checked event of the RecoveryAgentFromHPRB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void RecoveryAgentFromHPRB_Checked(object sender, RoutedEventArgs e)
        {
            // RecoveryAgentFromHPRB is checked in XAML and declared before
            // recoveryAgentDetailsGrid, so this first runs while that grid is still null. The
            // catch absorbs it, and UserControl_Loaded sets the visibility later.
            try
            {
                recoveryAgentDetailsGrid.Visibility = Visibility.Collapsed;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles the Checked event of the RecoveryAgentCustomSelRB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void RecoveryAgentCustomSelRB_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                recoveryAgentDetailsGrid.Visibility = Visibility.Visible;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles the Click event of the browseAgentButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void browseAgentButton_Click(object sender, RoutedEventArgs e)
        {
            // As with the image key, cancelling leaves the agent key empty, and only the path is
            // kept.
            customAgentKeyTB.Text = "";
            System.Windows.Forms.OpenFileDialog browse = new System.Windows.Forms.OpenFileDialog();
            browse.Filter = "Certificate Files(*.pfx, *.pem, *.crt, *.cer) | *.pfx;*.pem;*.crt;*.cer";
            System.Windows.Forms.DialogResult dr = browse.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                customAgentKeyTB.Text = browse.FileName;
            }
        }

        /// <summary>
        /// Handles the Checked event of the secureEraseCB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void secureEraseCB_Checked(object sender, RoutedEventArgs e)
        {
            secureEraseCB.Content = "Enabled";
        }

        /// <summary>
        /// Handles the Unchecked event of the secureEraseCB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void secureEraseCB_Unchecked(object sender, RoutedEventArgs e)
        {
            secureEraseCB.Content = "Disabled";
        }

        #endregion ITabbedPluginPage methods
    }
}
