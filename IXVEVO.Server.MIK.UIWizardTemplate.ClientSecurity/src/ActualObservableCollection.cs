/*
 * Keeps a collection of change-notifying items in which any item's property change is raised again
 * by the collection itself, both as its own PropertyChanged and as a Replace collection change for
 * that item, so bound views refresh when an element changes. Items are hooked when a constructor
 * copies them in or when they are added through Add.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public sealed class ActualObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public ActualObservableCollection() { }
        
        public ActualObservableCollection(IEnumerable<T> enumerable)
        {
            CopyFrom(enumerable);
        }
        
        public ActualObservableCollection(IReadOnlyCollection<T> list)
        {
            CopyFrom(list);
        }
        
        /// <summary>
        /// Writes straight into the inner list, so no collection-changed events fire while
        /// constructing, and an item already present is not added twice.
        /// </summary>
        private void CopyFrom(IEnumerable<T> collection)
        {
            IList<T> items = Items;
            if (collection != null && items != null)
            {
                using (IEnumerator<T> enumerator = collection.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.PropertyChanged += HandlePropertyChanged;
                        if(!items.Contains(enumerator.Current)) items.Add(enumerator.Current);
                    }
                }
            }
        }

        /// <summary>
        /// Hides rather than overrides the base Add, so the item is hooked only when Add is called
        /// through this type.
        /// </summary>
        public void Add(T item)
        {
            item.PropertyChanged += HandlePropertyChanged;
            base.Add(item);
        }

        public void Remove(T item)
        {
            item.PropertyChanged -= HandlePropertyChanged;
            base.Remove(item);
        }

        public void NotifyCollectionChanged()
        {
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            base.OnPropertyChanged(propertyChangedEventArgs);
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender));
        }
    }
}
