/*
 * A TextBox that serves as a DataGridView cell editor, with its plain Text as the cell's formatted
 * value. Each text change marks the current grid cell dirty. This lets the grid commit the edit.
 */
using System;
using System.Windows.Forms;
using Anketa;

namespace FormEditor
{
    internal class CellControl : TextBox, IDataGridViewEditingControl
    {
        private DataGridView DataGridView;
        private bool ValueChanged;
        private int RowIndex;

        public CellControl()
        {
        }

        public bool RepositionEditingControlOnValueChange
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the text box's own cursor over the editing panel.
        /// </summary>
        public Cursor EditingPanelCursor
        {
            get
            {
                return base.Cursor;
            }
        }

        public bool EditingControlValueChanged
        {
            get
            {
                return this.ValueChanged;
            }
            set
            {
                this.ValueChanged = value;
            }
        }

        public int EditingControlRowIndex
        {
            get
            {
                return this.RowIndex;
            }
            set
            {
                this.RowIndex = value;
            }
        }

        /// <summary>
        /// The setter calls ToString, so any value object is shown as text.
        /// </summary>
        public Object EditingControlFormattedValue
        {
            get
            {
                return this.Text;
            }
            set
            {
                this.Text = value.ToString();
            }
        }

        public DataGridView EditingControlDataGridView
        {
            get
            {
                return this.DataGridView;
            }
            set
            {
                this.DataGridView = value;
            }
        }

        /// <summary>
        /// Does nothing here, so the selectAll request from the grid has no effect.
        /// </summary>
        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        public Object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return this.EditingControlFormattedValue;
        }

        /// <summary>
        /// Claims every key, so arrow keys and Enter act inside the text box instead of moving the
        /// grid selection.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            return true;
        }

        /// <summary>
        /// The grid's cell style is not copied, so the box keeps its own font and colours.
        /// </summary>
        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
        }

        /// <summary>
        /// Every text change, including one made by the formatted-value setter, sets ValueChanged
        /// and tells the grid that the current cell is dirty. This requires
        /// EditingControlDataGridView to be assigned first.
        /// </summary>
        protected override void OnTextChanged(EventArgs eventargs)
        {
            this.ValueChanged = true;
            this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
            base.OnTextChanged(eventargs);
        }
    }
}
