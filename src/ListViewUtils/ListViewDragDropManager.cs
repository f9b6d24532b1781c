/*
 * Reorders the items of a ListView by drag and drop, moving them within its ItemsSource when that
 * is an ObservableCollection<T>. A left press records the pointer position and the index of the
 * item under it. Once the pointer has moved past the system drag distance, the move handler puts
 * an image of that item on the adorner layer and calls DoDragDrop. DragOver moves the image and
 * allows Move only while such a drag is running, and Drop moves the item to the index under the
 * pointer. dragIndex is the shared state: it is set on press, read during the drag, and reset
 * after DoDragDrop returns.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace FS20MST2.ListViewUtils
{
    /// <summary>
    /// Verschiebt die Einträge einer ListView per Drag and Drop innerhalb ihrer ItemsSource, einer
    /// ObservableCollection&lt;T&gt;.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        private readonly ListView listView;
        private Point dragStart;
        /// <summary>
        /// -1 means no item was pressed or no drag is running; Drop reads it while DoDragDrop is
        /// still running, before the finally block resets it.
        /// </summary>
        private int dragIndex = -1;
        /// <summary>
        /// Stays null when the item has no container or the list has no adorner layer; the drag
        /// then runs without an image.
        /// </summary>
        private DragAdorner dragAdorner;

        public ListViewDragDropManager(ListView listView)
        {
            this.listView = listView;
            this.DragAdornerOpacity = 0.7;
            // Without AllowDrop the ListView raises neither DragOver nor Drop.
            this.listView.AllowDrop = true;
            // Preview (tunneling) events reach the manager before the elements inside the items
            // handle the mouse.
            this.listView.PreviewMouseLeftButtonDown += this.ListView_PreviewMouseLeftButtonDown;
            this.listView.PreviewMouseMove += this.ListView_PreviewMouseMove;
            this.listView.DragOver += this.ListView_DragOver;
            this.listView.Drop += this.ListView_Drop;
        }

        /// <summary>
        /// Deckkraft des Bildes des gezogenen Eintrags, das beim Ziehen der Maus folgt.
        /// </summary>
        public double DragAdornerOpacity { get; set; }

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.dragStart = e.GetPosition(this.listView);
            // A press outside any item gives -1, so no drag can start from empty space.
            this.dragIndex = this.GetIndexAt(this.dragStart);
        }

        private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || this.dragIndex < 0)
            {
                return;
            }
            Vector moved = e.GetPosition(this.listView) - this.dragStart;
            // The drag starts only once the pointer has reached the system threshold on one of the
            // axes, so a click with slight jitter still just selects the item.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            // The container can be null for an item that has not been generated; the drag then
            // goes ahead without the image.
            ListViewItem container = (ListViewItem)this.listView.ItemContainerGenerator.ContainerFromIndex(this.dragIndex);
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.listView);
            if (container != null && layer != null)
            {
                // The grab offset is taken in the container's coordinates, so the image keeps the
                // grabbed point under the pointer.
                this.dragAdorner = new DragAdorner(this.listView, container, e.GetPosition(container), this.DragAdornerOpacity);
                this.dragAdorner.SetPosition(e.GetPosition(this.listView));
                layer.Add(this.dragAdorner);
            }
            try
            {
                // DoDragDrop kehrt erst nach dem Ablegen oder Abbrechen zurück.
                DragDrop.DoDragDrop(this.listView, this.listView.Items[this.dragIndex], DragDropEffects.Move);
            }
            finally
            {
                // layer is not null here, because the adorner is only created when a layer was
                // found.
                if (this.dragAdorner != null)
                {
                    layer.Remove(this.dragAdorner);
                    this.dragAdorner = null;
                }
                // Reset after both a drop and a cancel, so the next move without a new press does
                // nothing.
                this.dragIndex = -1;
            }
        }

        private void ListView_DragOver(object sender, DragEventArgs e)
        {
            // Other drag data shows the None effect, because only a drag started by this manager
            // sets dragIndex.
            e.Effects = this.dragIndex >= 0 ? DragDropEffects.Move : DragDropEffects.None;
            if (this.dragAdorner != null)
            {
                this.dragAdorner.SetPosition(e.GetPosition(this.listView));
            }
            e.Handled = true;
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            ObservableCollection<T> items = this.listView.ItemsSource as ObservableCollection<T>;
            // Dropping on empty space gives -1 and leaves the order unchanged.
            int dropIndex = this.GetIndexAt(e.GetPosition(this.listView));
            if (items != null && this.dragIndex >= 0 && dropIndex >= 0 && dropIndex != this.dragIndex)
            {
                // Move puts the item at the target index: dragging index 0 onto index 2 turns [A,
                // B, C] into [B, C, A].
                items.Move(this.dragIndex, dropIndex);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Index des Eintrags unter dem Punkt, -1 wenn dort keiner ist.
        /// </summary>
        private int GetIndexAt(Point position)
        {
            // The hit test returns the innermost element under the point, such as text in a cell,
            // not the item itself.
            DependencyObject element = this.listView.InputHitTest(position) as DependencyObject;
            if (element == null)
            {
                return -1;
            }
            // ContainerFromElement walks up from the hit element to the ListViewItem that contains
            // it.
            ListViewItem item = ItemsControl.ContainerFromElement(this.listView, element) as ListViewItem;
            return item == null ? -1 : this.listView.ItemContainerGenerator.IndexFromContainer(item);
        }

        /// <summary>
        /// Zeichnet den gezogenen Eintrag an der Mausposition.
        /// </summary>
        private class DragAdorner : Adorner
        {
            private readonly VisualBrush brush;
            private readonly Size size;
            private readonly Point grabOffset;
            private Point position;

            public DragAdorner(UIElement adornedElement, FrameworkElement item, Point grabOffset, double opacity)
                : base(adornedElement)
            {
                // A VisualBrush paints the item's current look, so the image matches the row that
                // is being dragged.
                this.brush = new VisualBrush(item) { Opacity = opacity };
                this.size = new Size(item.ActualWidth, item.ActualHeight);
                this.grabOffset = grabOffset;
                // The image must not catch hit tests, so that DragOver and Drop still reach the
                // ListView beneath it.
                this.IsHitTestVisible = false;
            }

            public void SetPosition(Point position)
            {
                this.position = position;
                this.InvalidateVisual();
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                // The top-left corner is the pointer minus the grab offset: a pointer at (100, 50)
                // and a grab at (20, 10) draw the image at (80, 40).
                drawingContext.DrawRectangle(this.brush, null, new Rect(this.position - (Vector)this.grabOffset, this.size));
            }
        }
    }
}
