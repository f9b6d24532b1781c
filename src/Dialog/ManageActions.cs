/*
 * Edits the FS20 commands of one Makro in a window owned by the main window. The commands sit in
 * currentFs20CommandToShow. Add, Edit, Remove, Clear and the move buttons change that list, and
 * each is gated first by IsMakroModifiable or IsMakroMaintained, which ask handlers set from
 * outside and refuse when none is set. Remove, Clear and some edits raise MakroChanged, which
 * MainWindow turns into its unsaved-changes flag. WindowClosing always cancels the close: it
 * writes the Makro back when it validates and then hides the window, so the same instance can be
 * reused through ShowMakro.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FS20MST2.ListViewUtils;
using FS20MST2.Model;
using FS20MST2.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FS20MST2.Dialog
{
    /// <summary>
    /// Interaktionslogik für ManageActions.xaml
    /// </summary>
    public partial class ManageActions : Window
    {
        /// <summary>
        /// Set when the list view raises Loaded and null before that.
        /// </summary>
        private FS20CommandListViewDragDropManager dragDropManager;

        public ManageActions(Window owner, Makro makro)
        {
            this.InitializeComponent();

            this.Owner = owner;
            // MainWindow later calls the same ShowMakro to switch an already open window to
            // another Makro.
            this.ShowMakro(makro);
        }

        private void ListViewDragDropManager_Loaded(object sender, RoutedEventArgs e)
        {
            ListView listView = sender as System.Windows.Controls.ListView;
            // The sender is the list view whose Loaded event fired, so the manager attaches to the
            // list that is on screen. The drag image is drawn at 30 percent opacity.
            this.dragDropManager =
                new FS20CommandListViewDragDropManager(listView)
                    {
                        DragAdornerOpacity = 0.3
                    };
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // The edited commands are written back with UpdateMakro only when a Makro is shown and
            // Validate returns null. Any non-null result leaves the Makro as it was.
            if ((this.currentMakroToShow != null)
                    && (this.currentMakroToShow.Validate() == null))
            {
                this.UpdateMakro();
            }

            // Cancelling and hiding keeps this instance alive, so MainWindow can show another
            // Makro in it later.
            this.Visibility = Visibility.Hidden;
            e.Cancel = true;
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            // With no isMakroModitableProvider set, IsMakroModifiable returns false and Add does
            // nothing.
            if (this.IsMakroModifiable())
            {
                FS20CommandDialog newFs20CommandDialog = new FS20CommandDialog();
                newFs20CommandDialog.Owner = this;

                // Prefill comes from the Makro's own trigger while this flag is set, which
                // ButtonClear turns off. Otherwise it comes from the last command added here, if
                // one was added since the last ButtonClear.
                if (this.homeAutomationCodeCanBeDefaulted)
                {
                    newFs20CommandDialog.HouseCode =this.currentMakroToShow.FS20Trigger.HouseCode;
                    newFs20CommandDialog.Adress = this.currentMakroToShow.FS20Trigger.Adress;
                    newFs20CommandDialog.Command = this.currentMakroToShow.FS20Trigger.Command;
                }
                else if (this.lastFS20Command != null)
                {
                    newFs20CommandDialog.HouseCode = this.lastFS20Command.HouseCode;
                    newFs20CommandDialog.Adress = this.lastFS20Command.Adress;
                    newFs20CommandDialog.Command = this.lastFS20Command.Command;
                }

                // ShowDialog blocks until the dialog ends. If HouseCode is still null afterwards,
                // nothing is added.
                newFs20CommandDialog.ShowDialog();
                if (newFs20CommandDialog.FS20CommandVar.HouseCode == null)
                {
                    return;
                }

                this.currentFs20CommandToShow.Add(newFs20CommandDialog.FS20CommandVar);

                // A clone of the added command becomes the prefill source for the next Add, but
                // only while homeAutomationCodeCanBeDefaulted is off.
                this.lastFS20Command = newFs20CommandDialog.FS20CommandVar.Clone();
            }
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            // IsMakroMaintained invokes isPushedAction before it returns true. If that handler is
            // missing, every edit handler stops here.
            if (!this.IsMakroMaintained())
                return;

            FS20CommandDialog entryFs20CommandDialog = new FS20CommandDialog();
            entryFs20CommandDialog.Owner = this;

            // First throws when nothing is selected, and the catch turns that into a silent
            // return.
            try
            {
                entryFs20CommandDialog.FS20CommandVar =
                    this.Fs20AktionenListView.GetSelectedItems<FS20Command>().First();
            }
            catch
            {
                return;
            }

            entryFs20CommandDialog.FS20CommandEntrySet = true;
            entryFs20CommandDialog.ShowDialog();

            // A null HouseCode after the dialog leaves the list unchanged.
            if (entryFs20CommandDialog.FS20CommandVar.HouseCode == null)
                return;

            // The entry to replace is found by its IsSelected flag and is replaced at the same
            // position, so the order of the commands stays the same.
            foreach (var item in this.currentFs20CommandToShow)
            {
                if (item.IsSelected)
                {
                    int i = this.currentFs20CommandToShow.IndexOf(item);
                    this.currentFs20CommandToShow.RemoveAt(i);
                    this.currentFs20CommandToShow.Insert(i, entryFs20CommandDialog.FS20CommandVar);

					if (this.currentFs20CommandToShow.Count > 1)
						this.currentFs20CommandToShow[i].IsSelected = true; // FS20-Command added to Makroeditor
					else
						SelectMakroInMakroEditor(); // if only one Makro in Makroeditor, update Makroeditor directly
                    // The loop must end right after the change. The collection was modified, and
                    // going on with the foreach would make the enumerator throw.
                    break;
                }
            }
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsMakroMaintained())
            {
                return;
            }

            // The selected items are copied out first, because removing items from the bound
            // collection changes SelectedItems while it is still being enumerated.
            ObservableCollection<FS20Command> fs20CommandsToDelete = new ObservableCollection<FS20Command>();
            foreach (var item in Fs20AktionenListView.SelectedItems)
            {
                fs20CommandsToDelete.Add(item as FS20Command);
            }
            foreach (var item in fs20CommandsToDelete)
            {
                this.currentFs20CommandToShow.Remove(item);
            }

            // MakroChanged is raised even when nothing was selected and nothing was removed.
            SelectMakroInMakroEditor();
        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsMakroMaintained())
            {
                return;
            }

            // After Clear, neither prefill source is active: lastFS20Command is null here, and the
            // trigger default is switched off below, so the next Add sets no prefill.
            this.lastFS20Command = null;
            this.currentFs20CommandToShow.Clear();

            SelectMakroInMakroEditor();

            this.homeAutomationCodeCanBeDefaulted = false;
        }

        private void SelectMakroInMakroEditor()
        {
            // The event carries null data. MainWindow's handler only sets its unsaved-changes
            // flag.
            if (this.MakroChanged != null)
            {
                this.MakroChanged(this, null);
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Hide does not raise Closing, so this path skips WindowClosing and its UpdateMakro
            // call.
            this.Hide();
        }

        private void ButtonMoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsMakroMaintained())
            {
                return;
            }

            FS20Command fs20Command = this.Fs20AktionenListView.SelectedItem as FS20Command;
            if (this.CurrentFs20CommandIsSelected(fs20Command))
            {
                return;
            }

            // Example: the command at index 3 is removed, inserted again at 2, and the selection
            // follows it to 2.
            int index = this.currentFs20CommandToShow.IndexOf(fs20Command);
            this.currentFs20CommandToShow.RemoveAt(index);
            this.currentFs20CommandToShow.Insert(index - 1, fs20Command);

            this.Fs20AktionenListView.SelectedIndex = index - 1;
        }

        private void ButtonMoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsMakroMaintained())
            {
                return;
            }

            FS20Command fs20Command = this.Fs20AktionenListView.SelectedItem as FS20Command;
            if (this.CurrentFs20CommandIsSelected(fs20Command))
            {
                return;
            }

            // Example: the command at index 1 is removed, inserted again at 2, and the selection
            // moves to 2.
            int index = this.currentFs20CommandToShow.IndexOf(fs20Command);
            this.currentFs20CommandToShow.RemoveAt(index);
            this.currentFs20CommandToShow.Insert(index + 1, fs20Command);

            this.Fs20AktionenListView.SelectedIndex = index + 1;
        }

        private bool IsMakroMaintained()
        {
            // Returns true only when isPushedAction is set, after invoking it with null event
            // data.
            if (this.isPushedAction != null)
            {
                this.isPushedAction(this, null);
                return true;
            }
            return false;
        }

        private bool IsMakroModifiable()
        {
            // The provider decides. With no provider the answer is false.
            if (this.isMakroModitableProvider != null)
            {
                return this.isMakroModitableProvider(this, null);
            }
            return false;
        }
    }
}
