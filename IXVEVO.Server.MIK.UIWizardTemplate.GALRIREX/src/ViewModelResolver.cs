/*
 * Builds the settings tree from an AutomatedDriverManagementSetting as four root TreeViewModel
 * groups: Categories, Softpaq Type, Actions and Compliance. Each child is created from one setting
 * string, a display label and a flag that is true when that string contains "Enabled". Every group
 * calls Initialize and then VerifyCheckedState after all its children are added, and only then is
 * it appended to the result.
 */
using IXVEVO.Server.MIK.SDKCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// Holds only a static method, so callers use ViewModelResolver.SetTree without creating an
    /// instance.
    /// </summary>
    public sealed class ViewModelResolver
    {

        /// <summary>
        /// Sets the tree.
        /// </summary>
        /// <param name="defaultSettings">The default settings.</param>
        /// <returns>Returns the tree</returns>
        public static IList<TreeViewModel> SetTree(AutomatedDriverManagementSetting defaultSettings)
        {
            List<TreeViewModel> result = new List<TreeViewModel>();

            /*
            * Categories
            *
            * */
            TreeViewModel categories = new TreeViewModel("Categories", "Categories", true);

            // The flag comes from an ordinal, case-sensitive Contains. For example, "Disabled"
            // gives false and "Enabled" gives true, while a lower-case "enabled" would give false.
            // A null setting string would throw here.
            categories.Children.Add(new TreeViewModel(defaultSettings.Categories.BIOS,
                                                                                                                           "BIOS",
                                                                                                                           defaultSettings.Categories.BIOS.Contains("Enabled")));

            categories.Children.Add(new TreeViewModel(defaultSettings.Categories.Firmware,
                                                                                                                             "Firmware",
                                                                                                                              defaultSettings.Categories.Firmware.Contains("Enabled")));

            categories.Children.Add(new TreeViewModel(defaultSettings.Categories.Software,
                                                                                                                            "Software",
                                                                                                                             defaultSettings.Categories.Software.Contains("Enabled")));

            categories.Children.Add(new TreeViewModel(defaultSettings.Categories.Driver,
                                                                                                                             "Driver",
                                                                                                                             defaultSettings.Categories.Driver.Contains("Enabled")));
            // Initialize and VerifyCheckedState are called only after the last child is added, in
            // this order, the same sequence used for every group below.
            categories.Initialize();
            categories.VerifyCheckedState();

            // Groups are appended in fixed order: Categories at index 0, Softpaq Type 1, Actions
            // 2, Compliance 3.
            result.Add(categories);

            /*
             * Softpaq Type
             *
             * */
            TreeViewModel softpaqType = new TreeViewModel("SoftpaqType", "Softpaq Type", true);

            // The setting string itself is the first argument, and the same string is tested for
            // "Enabled" to produce the third.
            softpaqType.Children.Add(new TreeViewModel( defaultSettings.SoftpaqType.Critical,
                                                                                                                              "Critical",
                                                                                                                              defaultSettings.SoftpaqType.Critical.Contains("Enabled")));

            // The property is named Recommend while the shown label is "Recommended".
            softpaqType.Children.Add(new TreeViewModel(defaultSettings.SoftpaqType.Recommend,
                                                                                                                             "Recommended",
                                                                                                                             defaultSettings.SoftpaqType.Recommend.Contains("Enabled") ));
            softpaqType.Children.Add(new TreeViewModel(defaultSettings.SoftpaqType.Routine,
                                                                                                                             "Routine",
                                                                                                                              defaultSettings.SoftpaqType.Routine.Contains("Enabled")));
 
            softpaqType.Initialize();
            softpaqType.VerifyCheckedState();

            result.Add(softpaqType);

            /*
             * Actions
             *
             * */
            TreeViewModel actions = new TreeViewModel("Actions", "Actions", true);

            // These two entries are read from defaultSettings.Action, singular, although the group
            // label is "Actions".
            actions.Children.Add(new TreeViewModel(defaultSettings.Action.UpdatesOnlyInstalled,
                                                                                                                              "Update Only Installed",
                                                                                                                              defaultSettings.Action.UpdatesOnlyInstalled.Contains("Enabled")));

            actions.Children.Add(new TreeViewModel(defaultSettings.Action.UpdateExistingMachine,
                                                                                                                              "Update existing machines",
                                                                                                                              defaultSettings.Action.UpdateExistingMachine.Contains("Enabled")  ));
            actions.Initialize();
            actions.VerifyCheckedState();

            result.Add(actions);

            /*
             * Compliance
             *
             * */
            TreeViewModel compliance = new TreeViewModel("Compliance", "Compliance", true);

            // The Compliance group has a single child, yet it still goes through Initialize and
            // VerifyCheckedState like the others.
            compliance.Children.Add(new TreeViewModel(defaultSettings.Compliance.Measure,
                                                                                                                                    "Measure",
                                                                                                                                   defaultSettings.Compliance.Measure.Contains("Enabled")));

            compliance.Initialize();
            compliance.VerifyCheckedState();

            result.Add(compliance);

            // Each call builds a new list with four roots and 4 + 3 + 2 + 1 = 10 children, so
            // callers never share tree instances.
            return result;
        }
    }
}
