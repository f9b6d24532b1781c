/*
 * Lets the user edit the ordered list of FS20 actions that belong to one Makro. The window binds
 * to itself, and its two dependency properties hold the edited Makro and the selected action. The
 * toolbar handlers for add, delete, edit, copy and move each change ManagedMakro.FS20Actions
 * directly, set CurrentFS20Command to the item that should be selected next, and then raise
 * MakroChanged. Add and edit open a modal ActionDialog behind a visible mask.
 * RefreshCurrentActions and AutosizeColumns then bring the list view up to date with the changed
 * collection.
 */
using FS20MST2.ListViewUtils;
using FS20MST2.Model;
using FS20MST2.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace FS20MST2.Dialog
{
    /// <summary>
    /// Interaktionslogik für ManageActions.xaml
    /// </summary>
    public partial class ManageActions : Window
    {
        // ---------------------------------------------------------------------------
        // Member variables
        // ---------------------------------------------------------------------------
        private readonly string defaultHouseCode;
        /// <summary>
        /// Used only in the constructor, to read the default house code; the string is copied
        /// there, so later changes in the main window do not reach this dialog.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// A closed WPF Window cannot be shown again, so this flag, exposed through IsWindowOpen,
        /// tells the owner whether this instance is still usable.
        /// </summary>
        private bool isWindowClosed;
        /// <summary>
        /// Held in a field so the manager created in ActionListView_Loaded stays referenced for the
        /// lifetime of the window.
        /// </summary>
        private ListViewDragDropManager<FS20Command> actionListViewDragDropManager = null;

        /// <summary>
        /// Raised by every list-changing handler, even when the add or edit dialog was cancelled.
        /// </summary>
        public event EventHandler MakroChanged;
        // ---------------------------------------------------------------------------
        // Construction
        // ---------------------------------------------------------------------------
        public ManageActions(MainWindow mainWindow, Makro makro)
        {
            // Both arguments are dereferenced right below, so a null fails early with a message
            // instead of inside the setup.
            if (mainWindow == null || makro == null)
            {
                throw new NullReferenceException("Parameter must not be null.");
            }

            this.isWindowClosed = false;
            this.mainWindow = mainWindow;
            this.defaultHouseCode = this.mainWindow.DefaultHouseCode;
            this.ManagedMakro = makro;

            // Preselects the first action so the edit, delete and move buttons work without a
            // click; an empty Makro leaves the selection null.
            if (ManagedMakro.FS20Actions.Count > 0)
            {
                this.CurrentFS20Command = ManagedMakro.FS20Actions[0];
            }
            // DataContext is set before InitializeComponent, so the XAML bindings resolve against
            // this window from the start.
            this.DataContext = this;
            InitializeComponent();
        }
        // ---------------------------------------------------------------------------
        // Methods
        // ---------------------------------------------------------------------------
        public void ShowMakro(Makro makro)
        {
            if (makro == null)
            {
                throw new NullReferenceException("Parameter must not be null.");
            }

            // Swaps the edited Makro in an already open window; CurrentFS20Command is not reset
            // here.
            this.ManagedMakro = makro;
        }
        public bool IsWindowOpen()
        {
            return !this.isWindowClosed;
        }
        protected override void OnClosed(EventArgs e)
        {
            // Runs after the window has closed, so IsWindowOpen returns false from this point on.
            this.isWindowClosed = true;
            base.OnClosed(e);
        }
        // ---------------------------------------------------------------------------
        // Event-Handler
        // ---------------------------------------------------------------------------
        private void ShowMask()
        {
            // The mask is shown while a child dialog is modal and is hidden again after ShowDialog
            // returns.
            mask.Visibility = Visibility.Visible;
        }
        private void HideMask()
        {
            mask.Visibility = Visibility.Hidden;
        }
        private void RefreshCurrentActions()
        {
            // HINWEIS: Alles andere löst die Aktualisierung nicht korrekt aus, 
            // da uns die Item-Klasse nicht von "INotifyPropertyChanged" ableitet.
            ICollectionView cv = CollectionViewSource.GetDefaultView(this.ManagedMakro.FS20Actions);
            cv.Refresh();
        }
        /// <summary>
        /// Enforces the Makro's limit before the dialog opens, so the user never fills in an action
        /// that could not be stored.
        /// </summary>
        private void ImageFS20ActionAdd_Click(object sender, EventArgs e)
        {
            // Neue Aktion anlegen
            if (!this.ManagedMakro.IsFS20CommandAddable())
            {
                MessageUtils.ShowError(String.Format("Es können maximal {0} Aktionen zu einem Makro angelegt werden.", Makro.MaxFS20Commands));
                return;
            }
            ActionDialog dialog = new ActionDialog();
            dialog.Owner = this;
            // The new action starts with the main window's default house code; the user can still
            // change it in the dialog.
            dialog.FS20Action.HouseCode = this.defaultHouseCode;
            ShowMask();
            bool? result = dialog.ShowDialog();
            if (result == true && result != null)
            {
                // Only a confirmed dialog adds its action, appends it at the end and selects it.
                this.ManagedMakro.FS20Actions.Add(dialog.FS20Action);
                this.CurrentFS20Command = dialog.FS20Action;
                AutosizeColumns();
            }
            HideMask();
            RefreshCurrentActions();
            if (MakroChanged != null)
            {
                MakroChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// The selection moves to the item that now sits at the removed position, or to the new
        /// last item if the last one was removed.
        /// </summary>
        private void ImageFS20ActionDel_Click(object sender, EventArgs e)
        {
            // Eine Aktion löschen
            if (CurrentFS20Command == null)
            {
                MessageUtils.ShowError("Zum Entfernen muss zuvor eine Aktion ausgewählt werden.");
                return;
            }
            int oldIndex = ManagedMakro.FS20Actions.IndexOf(CurrentFS20Command);
            this.ManagedMakro.FS20Actions.RemoveAt(oldIndex);
            if (ManagedMakro.FS20Actions.Count != 0)
            {
                // Example: in [A,B,C], deleting C (index 2) leaves two items, so 2 == Count and B
                // is selected; deleting A (index 0) selects index 0, now B.
                if (oldIndex == ManagedMakro.FS20Actions.Count)
                {
                    this.CurrentFS20Command = ManagedMakro.FS20Actions[ManagedMakro.FS20Actions.Count - 1];
                }
                else
                {
                    this.CurrentFS20Command = ManagedMakro.FS20Actions[oldIndex];
                }
            }
            RefreshCurrentActions();
            if (MakroChanged != null)
            {
                MakroChanged(this, new EventArgs());
            }
        }
        private void ImageFS20ActionEdit_Click(object sender, EventArgs e)
        {
            // Eine Aktion editieren
            if (CurrentFS20Command == null)
            {
                MessageUtils.ShowError("Zum Editieren muss zuvor eine Aktion ausgewählt werden.");
                return;
            }
            mask.Visibility = Visibility.Visible;
            ActionDialog dialog = new ActionDialog();
            dialog.Owner = this;
            // The dialog edits a clone, so cancelling leaves the stored action untouched.
            dialog.FS20Action = this.CurrentFS20Command.Clone();
            dialog.RefreshPauseTimeGui(); // Anzeige des Dropdown aktualisieren
            bool? result = dialog.ShowDialog();
            if (result == true && result != null)
            {
                // Replaces the original in place: inserting before removing keeps the position,
                // e.g. editing B in [A,B,C] gives [A,B',B,C] and then [A,B',C].
                FS20Command cloneAction = dialog.FS20Action.Clone();
                int oldIndex = this.ManagedMakro.FS20Actions.IndexOf(CurrentFS20Command);
                this.ManagedMakro.FS20Actions.Insert(oldIndex, cloneAction);
                this.ManagedMakro.FS20Actions.Remove(CurrentFS20Command);
                this.CurrentFS20Command = cloneAction;
                AutosizeColumns();
            }
            mask.Visibility = Visibility.Hidden;
            if (MakroChanged != null)
            {
                MakroChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Inserts a clone directly after the selected action; the selection stays on the original.
        /// </summary>
        private void ImageFS20ActionCopy_Click(object sender, EventArgs e)
        {
            // Eine Aktion kopieren 
            if (CurrentFS20Command == null)
            {
                MessageUtils.ShowError("Zum Kopieren muss zuvor eine Aktion ausgewählt werden.");
                return;
            }
            // The same check guards Add.
            if (!this.ManagedMakro.IsFS20CommandAddable())
            {
                MessageUtils.ShowError(String.Format("Es können maximal {0} Aktionen zu einem Makro angelegt werden.", Makro.MaxFS20Commands));
                return;
            }
            int indexToInsert = this.ManagedMakro.FS20Actions.IndexOf(CurrentFS20Command);
            this.ManagedMakro.FS20Actions.Insert(indexToInsert + 1, CurrentFS20Command.Clone());
            RefreshCurrentActions();
            if (MakroChanged != null)
            {
                MakroChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Moves by removing and reinserting one slot earlier: with B selected in [A,B,C],
        /// RemoveAt(1) gives [A,C], Insert(0,B) gives [B,A,C], and index 0 (B) is selected again.
        /// </summary>
        private void ImageFS20ActionMoveUp_Click(object sender, EventArgs e)
        {
            // Aktion nach oben verschieben
            if (CurrentFS20Command == null)
            {
                MessageUtils.ShowError("Zum Verschieben muss eine Aktion ausgewählt sein.");
                return;
            }
            FS20Command command = CurrentFS20Command;
            int oldIndex = this.ManagedMakro.FS20Actions.IndexOf(command);
            // The first item cannot move up, so the list is left unchanged and an error is shown.
            if (oldIndex == 0)
            {
                MessageUtils.ShowError("Die Aktion befindet sich bereits an erster Position.");
                return;
            }
            this.ManagedMakro.FS20Actions.RemoveAt(oldIndex);
            this.ManagedMakro.FS20Actions.Insert(oldIndex - 1, command);
            this.CurrentFS20Command = ManagedMakro.FS20Actions[oldIndex - 1];
            RefreshCurrentActions();
            if (MakroChanged != null)
            {
                MakroChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// The mirror image of MoveUp: the item is reinserted one slot later and stays selected.
        /// </summary>
        private void ImageFS20ActionMoveDown_Click(object sender, EventArgs e)
        {
            // Aktion nach unten verschieben
            if (CurrentFS20Command == null)
            {
                MessageUtils.ShowError("Zum Verschieben muss eine Aktion ausgewählt sein.");
                return;
            }
            FS20Command command = CurrentFS20Command;
            int oldIndex = this.ManagedMakro.FS20Actions.IndexOf(command);
            // The last item (index Count - 1) cannot move further down.
            if (oldIndex == this.ManagedMakro.FS20Actions.Count - 1)
            {
                MessageUtils.ShowError("Die Aktion befindet sich bereits an letzter Position.");
                return;
            }
            this.ManagedMakro.FS20Actions.RemoveAt(oldIndex);
            this.ManagedMakro.FS20Actions.Insert(oldIndex + 1, command);
            this.CurrentFS20Command = ManagedMakro.FS20Actions[oldIndex + 1];
            RefreshCurrentActions();
            if (MakroChanged != null)
            {
                MakroChanged(this, new EventArgs());
            }
        }
        private void ActionListView_Loaded(object sender, RoutedEventArgs e)
        {
            ListView listView = (ListView)sender;
            // The list view is only available once it has loaded, so the drag-and-drop manager is
            // attached here.
            this.actionListViewDragDropManager = new ListViewDragDropManager<FS20Command>(listView)
            {
                DragAdornerOpacity = 0.3
            };
        }
        /// <summary>
        /// Makes the GridView columns fit the current contents after items were added or edited.
        /// </summary>
        private void AutosizeColumns()
        {
            GridView listGridView = (lvFs20Actions.View as GridView);
            if (listGridView != null)
            {
                foreach (GridViewColumn col in listGridView.Columns)
                {
                    // Setting Width to NaN when it is already NaN is no change, so WPF would not
                    // remeasure; the column is first pinned to ActualWidth, and the NaN that
                    // follows then triggers a new auto-size.
                    if (Double.IsNaN(col.Width))
                    {
                        col.Width = col.ActualWidth;
                    }
                    col.Width = Double.NaN;
                }
            }
        }
        /// <summary>
        /// Double-clicking a row selects that row's action and runs the edit handler; Edit ignores
        /// its arguments, so null is passed.
        /// </summary>
        private void LvFs20Actions_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The check ensures the Content cast below only runs on a list item.
            if (sender is ListViewItem == false)
            {
                return;
            }

            FS20Command cmd = ((ListViewItem)sender).Content as FS20Command;
            this.CurrentFS20Command = cmd;
            ImageFS20ActionEdit_Click(null, null);
        }
        #region Dependency properties
        /// <summary>
        /// Being a dependency property, a new Makro set here updates every binding on this window.
        /// </summary>
        public Makro ManagedMakro
        {
            get { return (Makro)GetValue(ManagedMakroProperty); }
            set { SetValue(ManagedMakroProperty, value); }
        }
        public static readonly DependencyProperty ManagedMakroProperty = DependencyProperty.Register
        (
            "ManagedMakro",
            typeof(Makro),
            typeof(ManageActions),
            new UIPropertyMetadata(null)
        );

        /// <summary>
        /// Every handler reads the current action from here and writes the next selection back
        /// here.
        /// </summary>
        public FS20Command CurrentFS20Command
        {
            get { return (FS20Command)GetValue(CurrentFS20CommandProperty); }
            set { SetValue(CurrentFS20CommandProperty, value); }
        }
        public static readonly DependencyProperty CurrentFS20CommandProperty = DependencyProperty.Register
        (
            "CurrentFS20Command",
            typeof(FS20Command),
            typeof(ManageActions),
            new UIPropertyMetadata(null)
        );
        #endregion
    }

}
