using System.ComponentModel;
using System.Windows.Forms;

namespace FormEditor
{
    /// <summary>
    /// Base of the element property dialogs that FormCell.ShowProperties opens. Cell must be set
    /// before the dialog is shown, and its DataGridView must be an EditorDataGrid.
    /// </summary>
    internal class CellProperties : Form
    {
        public FormCell Cell;

        /// <summary>
        /// Refuses an Id that another element has; the edited cell may keep its own. Cancel keeps
        /// focus in the box, and the Cancel button skips validation, so the dialog can still close.
        /// </summary>
        protected void OnIdValidating(object sender, CancelEventArgs e)
        {
            FormCell FoundCell = ((EditorDataGrid)Cell.DataGridView).FindCellById(((TextBox)sender).Text);
            if (FoundCell != null && FoundCell != Cell)
            {
                MessageBox.Show("Элемент управления для такого вопроса уже есть"
                    , "Ошибка"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Error);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Called by OK after the fields are written: records the edit for Undo and closes.
        /// </summary>
        protected void StoreAndClose()
        {
            ((EditorDataGrid)Cell.DataGridView).StoreCurrentState();
            Close();
        }

        /// <summary>
        /// Lines of a multi-line box joined by CR LF, as ImportFromXml and the previews expect.
        /// </summary>
        protected static string JoinLines(TextBox Box)
        {
            return Box.Text.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }
    }
}
