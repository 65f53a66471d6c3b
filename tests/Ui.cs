using System;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FormEditor.Tests
{
    /// <summary>
    /// Drives the program's windows the way a user would: menu items, buttons, and the dialogs
    /// that the program shows modally, reached through a timer on the UI thread.
    /// </summary>
    static class Ui
    {
        public static T Find<T>(Control Parent, string Name) where T : Control
        {
            return (T)Parent.Controls.Find(Name, true)[0];
        }

        public static void Click(Form Form, string MenuItemName)
        {
            MenuItem(Form.MainMenuStrip.Items, MenuItemName).PerformClick();
        }

        private static ToolStripItem MenuItem(ToolStripItemCollection Items, string Name)
        {
            foreach (ToolStripItem Item in Items)
            {
                if (Item.Name == Name)
                    return Item;
                ToolStripMenuItem Menu = Item as ToolStripMenuItem;
                ToolStripItem Found = Menu == null ? null : MenuItem(Menu.DropDownItems, Name);
                if (Found != null)
                    return Found;
            }
            return null;
        }

        /// <summary>
        /// Runs Act on the newest modal form of type T as soon as it is open; call it before the
        /// action that shows the form.
        /// </summary>
        public static void WhenShown<T>(Action<T> Act) where T : Form
        {
            Timer Timer = new Timer();
            Timer.Interval = 50;
            Timer.Tick += delegate
            {
                for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                {
                    Form Open = Application.OpenForms[i];
                    if (Open is T && Open.Visible && Open.Modal)
                    {
                        Timer.Stop();
                        Timer.Dispose();
                        Act((T)Open);
                        return;
                    }
                }
            };
            Timer.Start();
        }

        /// <summary>
        /// A mouse click on Button: the focus moves to it first, so the control left behind is
        /// validated, and the button is clicked only when validation let the focus go.
        /// </summary>
        public static void Press(Button Button)
        {
            Button.Select();
            if (Button.Focused)
                Button.PerformClick();
        }

        /// <summary>
        /// What the grid does when the mouse is double-clicked over Cell.
        /// </summary>
        public static void DoubleClick(EditorDataGrid Grid, DataGridViewCell Cell)
        {
            typeof(DataGridView).GetMethod("OnCellDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(Grid, new object[] { new DataGridViewCellEventArgs(Cell.ColumnIndex, Cell.RowIndex) });
        }

        public static MainForm StartMainForm()
        {
            MainForm Form = new MainForm();
            Form.Show();
            Application.DoEvents();
            return Form;
        }

        public static EditorDataGrid Grid(MainForm Form)
        {
            return Find<EditorDataGrid>(Form, "grid");
        }

        /// <summary>
        /// Makes Cell the only selected cell and the current one.
        /// </summary>
        public static void Select(EditorDataGrid Grid, params DataGridViewCell[] Cells)
        {
            Grid.ClearSelection();
            Grid.CurrentCell = Cells[0];
            foreach (DataGridViewCell Cell in Cells)
                Cell.Selected = true;
        }
    }
}
