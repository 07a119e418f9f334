/*
 * Dialog that lets the user reorder a list of boot devices with up and down buttons. The
 * constructor copies the list into an ObservableCollection, so the caller's list is untouched and
 * the list box, bound on Loaded, refreshes as items move. OK raises BootOrderUpdated with a new
 * list in the current order and closes the window; Cancel closes it without raising the event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.BCU.UI
{
    /// <summary>
    /// Receives the device names in their new top-to-bottom order.
    /// </summary>
    public delegate void BootOrderSaved(List<string> reorderedBootList);

    /// <summary>
    /// Interaction logic for PopupBootOrder.xaml
    /// </summary>
    public partial class PopupBootOrder : Window
    {
        #region PRIVATE MEMBERS

        private ObservableCollection<string> _bootDevices;
        private ILogger _logger;

        #endregion

        #region EVENTS

        public event BootOrderSaved BootOrderUpdated;
        #endregion

        #region CONSTRUCTORS

        public PopupBootOrder(List<string> bootDevices)
        {
            InitializeComponent();
            _logger = LogService.GetInstance();
            _bootDevices = new ObservableCollection<string>(bootDevices);
            this.Loaded += this.PopupBootOrder_Loaded;
        }

        private void PopupBootOrder_Loaded(object sender, RoutedEventArgs e)
        {
            lstBoxBootDevices.ItemsSource = _bootDevices;
        }

        #endregion

        #region EVENT HANDLERS

        /// <summary>
        /// Swaps the selected item with the one above it and keeps it selected: with [A, B, C] and
        /// B selected, the list becomes [B, A, C] and the selection moves to index 0. Nothing
        /// happens for the top item or when nothing is selected (index -1).
        /// </summary>
        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                int selectedIndex = lstBoxBootDevices.SelectedIndex;
                if (selectedIndex > 0)
                {
                    string itemSelected = _bootDevices[selectedIndex];
                    _bootDevices.RemoveAt(selectedIndex);
                    _bootDevices.Insert(selectedIndex - 1, itemSelected);
                    lstBoxBootDevices.SelectedIndex = selectedIndex - 1;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while moving an item UP in priority inside the listbox of boot devices.", ex);
            }
        }

        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectedIndex = lstBoxBootDevices.SelectedIndex;
                // The guard skips both no selection (-1) and the last item, whose index plus one
                // would run past the end.
                if (selectedIndex >= 0 && selectedIndex + 1 < _bootDevices.Count)
                {
                    string itemSelected = _bootDevices[selectedIndex];
                    _bootDevices.RemoveAt(selectedIndex);
                    _bootDevices.Insert(selectedIndex + 1, itemSelected);
                    lstBoxBootDevices.SelectedIndex = selectedIndex + 1;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while moving an item DOWN in priority inside the listbox of boot devices.", ex);
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Subscribers get a snapshot copy, so later changes to the collection do not reach
                // them. The window closes whether or not anyone subscribed.
                if(BootOrderUpdated != null)
                    BootOrderUpdated(_bootDevices.ToList<string>());
                this.Close();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught when user confirms the order of boot devices and OK is pressed.", ex);
            }

        }
        #endregion
    }
}
