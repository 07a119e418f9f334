using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.Win32;
using Security.Tests.Sdk;
using Xunit;

namespace Security.Tests.UI
{
    /// <summary>
    /// The wizards' baseline picker (BaselineUIHelper.SelectBaseline), answered as a user would:
    /// the picker's name box is filled in (or read) and OK is clicked.
    /// </summary>
    public class BaselinePickerTests
    {
        /// <summary>Opens the picker; once it shows, answer gets its name box, then OK is clicked.</summary>
        private static BaselineConfigurationItem Pick(MIKCore core, Action<ComboBox> answer)
        {
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                Form picker = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Visible);
                if (picker != null)
                {
                    Application.Idle -= idle;
                    answer(picker.Controls.OfType<ComboBox>().Single());
                    ((Button)picker.AcceptButton).PerformClick();
                }
            };
            Application.Idle += idle;
            // The dialog installs the WinForms synchronization context on this (the test runner's) thread.
            SynchronizationContext runner = SynchronizationContext.Current;
            try
            {
                return BaselineUIHelper.SelectBaseline(null, core, FeatureType.SureStart, true);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(runner);
            }
        }

        [Fact]
        public void ANameTypedInMakesTheBaselineAndTheNextPickerOffersIt()
        {
            MIKCore core = SdkServer.Core(SdkServer.Connect());
            core.CreateEmptyBaseline("Lab", out _);
            try
            {
                BaselineConfigurationItem created = Pick(core, names => names.Text = " New lab ");
                Assert.Equal("New lab", created.Name);
                Assert.Equal(new[] { "Lab", "New lab" }, core.GetAllConfigurationBaselines().Select(b => b.Name).OrderBy(n => n));

                string offered = null;
                Assert.Equal(created.UniqueID, Pick(core, names => offered = names.Text).UniqueID);
                Assert.Equal("New lab", offered);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(BaselineHelper.BaselineRegistryPath, false);
            }
        }
    }
}
