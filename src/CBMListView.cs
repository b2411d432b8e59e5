/*
 * Extends ListView so the focused row is selected again when the control loses focus or its
 * selection changes. When Selectable is false, focus and selection are cleared before each paint
 * message reaches the base window procedure. Sort installs a ListViewItemComparer as
 * ListViewItemSorter, either with a chosen compare type or as a date-time compare with a given
 * format.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace PrinterCalibration
{
    public partial class CBMListView : ListView
    {
        /// <summary>
        /// Windows paint message number; WndProc uses it to run UnselectItem before every repaint.
        /// </summary>
        private const int WM_PAINT = 0x000F;

        private bool m_Selectable = true;

        public CBMListView()
        {
            InitializeComponent();

            // Double buffering reduces flicker from the repaints that follow each clearing of the
            // selection.
            this.DoubleBuffered = true;
        }

        public bool Selectable
        {
            get
            {
                return this.m_Selectable;
            }
            set
            {
                this.m_Selectable = value;
            }
        }

        public void Sort(int column, SortOrder order, ListViewItemComparer.Type type)
        {
            // Assigning ListViewItemSorter makes the list sort right away; compare types other
            // than date-time get an empty format string.
            this.ListViewItemSorter = new ListViewItemComparer(column, order, type, string.Empty);
        }

        public void Sort(int column, SortOrder order, string dateTimeFormat)
        {
            this.ListViewItemSorter = new ListViewItemComparer(column, order, ListViewItemComparer.Type.DateTime, dateTimeFormat);
        }

        protected override void OnLeave(EventArgs e)
        {
            this.SelectItem();
            base.OnLeave(e);
        }

        protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
        {
            this.SelectItem();
            base.OnItemSelectionChanged(e);
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_PAINT:
                    // Runs before base painting, so with Selectable false a selection made by a
                    // click or by SelectItem is cleared before it can be drawn.
                    this.UnselectItem();
                    break;
                default:
                    break;
            }
            base.WndProc(ref m);
        }

        private void SelectItem()
        {
            // Index is -1 for an item that is no longer in a list; this check keeps Items[...]
            // from throwing.
            if ((this.FocusedItem != null) && (0 <= this.FocusedItem.Index))
            {
                this.Items[this.FocusedItem.Index].Selected = true;
            }
        }

        private void UnselectItem()
        {
            if (this.m_Selectable == false)
            {
                if (this.FocusedItem != null)
                {
                    this.FocusedItem.Focused = false;
                }
                if (this.SelectedIndices.Count != 0)
                {
                    this.SelectedIndices.Clear();
                }
            }
        }
    }
}
