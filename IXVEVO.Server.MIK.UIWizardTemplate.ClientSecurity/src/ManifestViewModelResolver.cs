/*
 * Converts a manifest's items into the Category tree shown for selection and writes edited
 * selections back into the manifest. ToCategories walks groups, watched items and option items
 * recursively, turning watch status codes into booleans, and FromCategories walks the tree the
 * other way, turning booleans back into codes. Entries of any other type are logged and skipped.
 */
using System.Collections.Generic;


using IXVEVO.Server.MIK.UI.Templates.Interfaces;

using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity;

using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public sealed class ManifestViewModelResolver
    {
        public static HEPApplications ToViewModel(ManifestObject manifestObject)
        {
            // Null defaults are passed here, and FindMatchingItem returns null for a null list.
            IList<Category> categories = ToCategories(manifestObject.Items, null);
            return new HEPApplications(manifestObject, categories);
        }
        
        private static IList<Category> ToCategories(IEnumerable<IItem> watchedItems, IEnumerable<IItem> defaultWatchedItems)
        {
            List<Category> items = new List<Category>();
            foreach (IItem watchedItem in watchedItems)
            {
                Category category = null;
                if (watchedItem is Group)
                {
                    var group = watchedItem as Group;
                    var defaultGroup = FindMatchingItem(defaultWatchedItems, watchedItem) as Group;
                    var children = ToCategories(group.Items, defaultGroup?.Items);
                    category = Category.CreateGroup(group.Name, children);
                }
                else if (watchedItem is WatchedItem)
                {
                    var watchedItemComponents = watchedItem as WatchedItem;
                    // Status 1 or 3 counts as selected, and install check 1 counts as installed;
                    // for example, status 3 with install check 0 gives selected and not installed.
                    var isSelected = (watchedItemComponents.WatchStatus == 1 || watchedItemComponents.WatchStatus == 3);
                    var ifInstalled = (watchedItemComponents.InstallCheck == 1);
                    // Null and empty component lists both take the childless branch, since a null
                    // count does not compare greater than zero.
                    if ((watchedItemComponents.Items?.Count > 0))
                    {
                        var componentCategories = ToCategories(watchedItemComponents.Items, null);
                        category = Category.CreateItem(watchedItemComponents.Id, watchedItemComponents.Name, isSelected, ifInstalled, componentCategories);

                    }
                    else
                    {
                        category = Category.CreateItem(watchedItemComponents.Id, watchedItemComponents.Name, isSelected, ifInstalled);
                    }

                }
                else if (watchedItem is OptionItem)
                {
                    var option = watchedItem as OptionItem;
                    // Any Selected value above zero counts as selected.
                    category = Category.CreateOptionItem(option.Name, (option.Selected > 0), option);
                }
                else
                {
                    LogService.GetInstance().Error ($"Invalid Type: {watchedItem.GetType()} in manifest");
                }

                if (category != null)
                {
                    items.Add(category);
                }
            }
            return items;
        }

        /// <summary>
        /// Returns the first item of the same exact type whose group id or item id matches, or null
        /// for a null list or no match; option items never match.
        /// </summary>
        private static IItem FindMatchingItem(IEnumerable<IItem> items, IItem itemToMatch)
        {
            if (items != null)
            {
                foreach (IItem item in items)
                {
                    if (item.GetType() != itemToMatch.GetType())
                    {
                        continue;
                    }
                    if (item is Group)
                    {
                        if ((item as Group).GroupId == (itemToMatch as Group).GroupId)
                        {
                            return item;
                        }
                    }
                    else if (item is WatchedItem)
                    {
                        if ((item as WatchedItem).Id == (itemToMatch as WatchedItem).Id)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Writes the tree back into the manifest the view model was built from and returns that
        /// manifest.
        /// </summary>
        public static ManifestObject ToObject(HEPApplications manifestViewModel)
        {
            var manifest = manifestViewModel.ManifestObject;
            FromCategories(manifestViewModel.Children, manifest);
            return (manifest);
        }
        
        public static void FromCategories(IList<Category> categories, ManifestObject manifestObject)
        {
  
            foreach (Category category in categories)
            {
                // An empty id marks groups and option items: a group with children only recurses
                // and writes nothing for itself, and a childless entry is written only when it has
                // an option group name.
                if (category.Id == System.Guid.Empty)
                {
                    if (category.Children.Count > 0)
                    {
                        FromCategories(category.GetChildren(), manifestObject);
                    }
                    else
                    {
                        // Uses a plain empty check, so a whitespace-only group name is still
                        // written here even though it does not make the category an option.
                        if (!string.IsNullOrEmpty(category.OptionsGroupName))
                        {
                            var option = category.WatchedItemComponents as OptionItem;
                            var optionName = option.OptionName;
                            manifestObject.UpdateOptionSelectedStatus(category.OptionsGroupName, optionName, category.IsSelected);
                        }
                    }

                }
                else
                {
                    // Not selected, including the mixed null state, becomes 2, selected becomes 1,
                    // and selected with IfInstalled becomes 3; for example, true plus installed
                    // gives 3, which ToCategories reads back as selected.
                    int watchState;
                    if (category.IsSelected == true)
                    {
                        watchState = 1;
                    }
                    else
                    {
                        watchState = 2;
                    }
                    if (category.IfInstalled == true && category.IsSelected == true)
                    {
                        watchState = 3;
                    }
                    manifestObject.UpdatedItemWatchStatus(category.Id, watchState);
           
                    if (category.Children.Count > 0)
                    {
                        FromCategories(category.GetChildren(), manifestObject);
                    }


                }
            }

        }
    }
}
