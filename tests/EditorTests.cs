/*
 * Tests of the form editor, driven through the Ui helper. Each test starts a fresh main form,
 * finds its EditorDataGrid, selects cells and clicks menu items by name. Modal dialogs are
 * answered by handlers that WhenShown registers before the click that opens them. The tests check
 * grid sizing, cell editing, control types, merging and splitting, formatting, undo, input limits
 * in the size dialog, and saving and loading layouts. Every main form is disposed at the end of
 * its using block, so no grid state carries over between tests.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace FormEditor.Tests
{
    public class EditorTests
    {
        [Fact]
        public void StartShowsEditableGridOfFormCells()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                Assert.True(Grid.ColumnCount > 0 && Grid.RowCount > 0);
                Ui.Select(Grid, Grid.Rows[0].Cells[0]);
                // BeginEdit(true) must succeed and leave a CellControl as the editing control, so
                // cells are edited through the editor's own control.
                Assert.True(Grid.BeginEdit(true));
                Assert.IsType<CellControl>(Grid.EditingControl);
            }
        }

        [Fact]
        public void NewLayoutAndLayoutParametersTakeSizeFromDialog()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                // The handler is registered before menuNew is clicked. It fills in and confirms
                // the dialog while the click is still waiting on it.
                Ui.WhenShown<MaketParametersForm>(delegate (MaketParametersForm Dialog)
                {
                    Ui.Find<TextBox>(Dialog, "textColumnCount").Text = "3";
                    Ui.Find<TextBox>(Dialog, "textRowCount").Text = "2";
                    Ui.Find<Button>(Dialog, "buttonOK").PerformClick();
                });
                Ui.Click(Form, "menuNew");
                Assert.Equal(3, Ui.Grid(Form).ColumnCount);
                Assert.Equal(2, Ui.Grid(Form).RowCount);

                // A value is put in the last cell of the 3x2 grid. Later asserts use it to show
                // that resizing keeps the existing cells.
                Ui.Grid(Form).Rows[1].Cells[2].Value = "Kept";
                string Shown = null;
                Ui.WhenShown<MaketParametersForm>(delegate (MaketParametersForm Dialog)
                {
                    // The column count is read before it is overwritten, to check that the dialog
                    // opens showing the current size, 3.
                    Shown = Ui.Find<TextBox>(Dialog, "textColumnCount").Text;
                    Ui.Find<TextBox>(Dialog, "textColumnCount").Text = "4";
                    Ui.Find<TextBox>(Dialog, "textRowCount").Text = "5";
                    Ui.Find<Button>(Dialog, "buttonOK").PerformClick();
                });
                Ui.Click(Form, "menuParameters");
                Assert.Equal("3", Shown);
                Assert.Equal(4, Ui.Grid(Form).ColumnCount);
                Assert.Equal(5, Ui.Grid(Form).RowCount);
                Assert.Equal("Kept", Ui.Grid(Form).Rows[1].Cells[2].Value);
            }
        }
    

        [Fact]
        public void TypedTextIsCommittedToCell()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                // Grid cells are FormCell objects, so this cast holds for any cell.
                FormCell Cell = (FormCell)Grid.Rows[1].Cells[2];
                Ui.Select(Grid, Cell);
                Grid.BeginEdit(true);
                // Setting the editing control's text and then calling EndEdit stands in for
                // typing. EndEdit commits the value into the cell and records a step, which
                // CanUndo then reports.
                Grid.EditingControl.Text = "Фамилия";
                Grid.EndEdit();
                Assert.Equal("Фамилия", Cell.Value);
                Assert.True(Grid.CanUndo);
            }
        }

        [Fact]
        public void ElementMenuSetsEachControlType()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                FormCell Cell = (FormCell)Grid.Rows[0].Cells[0];
                // Items and Types are parallel arrays: clicking menu item i must set control type
                // i.
                string[] Items = { "menuTextBox", "menuCheckBox", "menuComboBox", "menuListBox", "menuDate", "menuObject", "menuPlusMinusBox", "menuLabel" };
                EditorDataGrid.ControlTypeEnum[] Types = { EditorDataGrid.ControlTypeEnum.TextBox, EditorDataGrid.ControlTypeEnum.CheckBox,
                    EditorDataGrid.ControlTypeEnum.ComboBox, EditorDataGrid.ControlTypeEnum.ListBox, EditorDataGrid.ControlTypeEnum.Date,
                    EditorDataGrid.ControlTypeEnum.Object, EditorDataGrid.ControlTypeEnum.PlusMinusBox, EditorDataGrid.ControlTypeEnum.Label };
                for (int i = 0; i < Items.Length; i++)
                {
                    // The cell is selected again before each click, so every menu item acts on the
                    // same cell.
                    Ui.Select(Grid, Cell);
                    Ui.Click(Form, Items[i]);
                    Assert.Equal(Types[i], Cell.ControlType);
                }
            }
        }

        [Fact]
        public void MergeJoinsCellsOfOneRowAndSplitSeparatesThem()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                DataGridViewCellCollection Row = Grid.Rows[2].Cells;
                // Merging cells 1 to 3 of row 2 makes cell 1 the first cell of a span of 3, cell 2
                // an inner cell and cell 3 the last cell. Each of them points back to cell 1
                // through SpanCell.
                Ui.Select(Grid, Row[1], Row[3]);
                Ui.Click(Form, "menuMerge");
                FormCell First = (FormCell)Row[1];
                Assert.Equal(3, First.ColSpan);
                Assert.True(First.FirstSpanCell);
                Assert.True(((FormCell)Row[2]).InnerSpanCell);
                Assert.True(((FormCell)Row[3]).LastSpanCell);
                Assert.Same(First, ((FormCell)Row[3]).SpanCell);

                // Selecting only the inner cell is enough for split to undo the whole span.
                Ui.Select(Grid, Row[2]);
                Ui.Click(Form, "menuSplit");
                Assert.Equal(1, First.ColSpan);
                foreach (FormCell Cell in Row)
                    Assert.False(Cell.FirstSpanCell || Cell.InnerSpanCell || Cell.LastSpanCell);
            }
        }

        [Fact]
        public void FormatMenuSetsBordersAlignmentFontAndColours()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                FormCell Cell = (FormCell)Grid.Rows[0].Cells[0];
                Ui.Select(Grid, Cell);
                Ui.Click(Form, "menuBorderTop");
                Ui.Click(Form, "menuBorderBottom");
                Ui.Click(Form, "menuAlignBottomRight");
                // The font dialog is handled as a plain Form. The handler picks "12" in whichever
                // ListBox lists it and confirms through the dialog's AcceptButton.
                Ui.WhenShown<Form>(delegate (Form Dialog)
                {
                    foreach (Control List in Dialog.Controls)
                        if (List is ListBox && ((ListBox)List).Items.Contains("12"))
                            ((ListBox)List).SelectedItem = "12";
                    Dialog.AcceptButton.PerformClick();
                });
                Ui.Click(Form, "menuFont");
                // Both top and bottom are Single, so each border click adds a side instead of
                // replacing the one set before.
                Assert.Equal(DataGridViewAdvancedCellBorderStyle.Single, Cell.Border.Top);
                Assert.Equal(DataGridViewAdvancedCellBorderStyle.Single, Cell.Border.Bottom);
                Assert.Equal(DataGridViewContentAlignment.BottomRight, Cell.Style.Alignment);
                Assert.Equal(12f, Cell.Style.Font.Size);
                // The cell below keeps a different alignment, showing that formatting reaches only
                // the selected cell.
                Assert.NotEqual(DataGridViewContentAlignment.BottomRight, ((FormCell)Grid.Rows[1].Cells[0]).Style.Alignment);

                // menuBorderNone clears the sides set above.
                Ui.Click(Form, "menuBorderNone");
                Assert.Equal(DataGridViewAdvancedCellBorderStyle.None, Cell.Border.Top);
            }
        }

        [Fact]
        public void UndoBringsBackTheStateBeforeTheLastChange()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                Ui.Select(Grid, Grid.Rows[0].Cells[0]);
                // Two changes are made on different cells. One undo reverts only the later Date on
                // cell 1, back to Label, and leaves the CheckBox on cell 0.
                Ui.Click(Form, "menuCheckBox");
                Ui.Select(Grid, Grid.Rows[0].Cells[1]);
                Ui.Click(Form, "menuDate");
                Ui.Click(Form, "menuUndo");
                Assert.Equal(EditorDataGrid.ControlTypeEnum.Label, ((FormCell)Grid.Rows[0].Cells[1]).ControlType);
                Assert.Equal(EditorDataGrid.ControlTypeEnum.CheckBox, ((FormCell)Grid.Rows[0].Cells[0]).ControlType);
            }
        }
    

        [Fact]
        public void LayoutSizeOutsideOneTo200KeepsDialogOpenWithErrorMark()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                // "0" and "201" fall just outside the accepted range of 1 to 200, and "abc" is not
                // a number.
                foreach (string Wrong in new string[] { "0", "201", "abc" })
                {
                    bool StillOpen = false;
                    string Error = null;
                    Ui.WhenShown<MaketParametersForm>(delegate (MaketParametersForm Dialog)
                    {
                        TextBox Columns = Ui.Find<TextBox>(Dialog, "textColumnCount");
                        Columns.Focus();
                        Columns.Text = Wrong;
                        Ui.Press(Ui.Find<Button>(Dialog, "buttonOK"));
                        StillOpen = Dialog.Visible;
                        // The dialog must still be visible after OK, with an error on the column
                        // box. The error provider is private, so it is read by reflection through
                        // the field name errorProvider1.
                        ErrorProvider Provider = (ErrorProvider)typeof(MaketParametersForm)
                            .GetField("errorProvider1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Dialog);
                        Error = Provider.GetError(Columns);
                        // Cancel discards the dialog, so the grid keeps the 5 columns it starts
                        // with.
                        Ui.Find<Button>(Dialog, "buttonCancel").PerformClick();
                    });
                    Ui.Click(Form, "menuNew");
                    Assert.True(StillOpen, Wrong);
                    Assert.NotEqual("", Error);
                    Assert.Equal(5, Ui.Grid(Form).ColumnCount);
                }
            }
        }

        [Fact]
        public void SavedLayoutOpensAsTheSameGridWithWarningsForMissingIds()
        {
            // The layout is saved from one main form and loaded into a second one, so the check
            // covers the file and not state held in memory.
            string FileName = Path.GetTempFileName();
            string Saved;
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                Grid.NewLayout(3, 2);
                Grid.Rows[0].Cells[0].Value = "Имя:";
                Ui.Select(Grid, Grid.Rows[0].Cells[1]);
                Ui.Click(Form, "menuTextBox");
                Ui.Select(Grid, Grid.Rows[0].Cells[2]);
                Ui.Click(Form, "menuCheckBox");
                ((FormCell)Grid.Rows[0].Cells[2]).Id = "Agree";
                Ui.Select(Grid, Grid.Rows[1].Cells[0], Grid.Rows[1].Cells[1]);
                Ui.Click(Form, "menuMerge");
                // The merged cells are still selected, so the border and alignment apply to the
                // span. After the reload they are read from its first cell.
                Ui.Click(Form, "menuBorderBottom");
                Ui.Click(Form, "menuAlignMiddleRight");
                // Only the check box gets an Id. The single warning names row 1, column 2, which
                // is the text box at zero-based row 0, column 1, so warnings count rows and
                // columns from 1, and the label cell draws none.
                Assert.Equal(new string[] { "Не указан вопрос в строке 1 в колонке 2" }, Grid.SaveLayout(FileName).ToArray());
                // GetLayoutXml(null) is compared before and after the reload, so loading must
                // reproduce the whole layout, not only the cells checked below.
                Saved = Grid.GetLayoutXml(null);
            }
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                Grid.LoadLayout(FileName);
                Assert.Equal(Saved, Grid.GetLayoutXml(null));
                FormCell Merged = (FormCell)Grid.Rows[1].Cells[0];
                Assert.Equal(2, Merged.ColSpan);
                Assert.Same(Merged, ((FormCell)Grid.Rows[1].Cells[1]).SpanCell);
                Assert.Equal(DataGridViewContentAlignment.MiddleRight, Merged.Style.Alignment);
                Assert.Equal(DataGridViewAdvancedCellBorderStyle.Single, Merged.Border.Bottom);
                Assert.Equal(EditorDataGrid.ControlTypeEnum.CheckBox, ((FormCell)Grid.Rows[0].Cells[2]).ControlType);
            }
            File.Delete(FileName);
        }
    

        [Fact]
        public void SpanIsCutAtTheLastColumnAndReplacesSpansItOverlaps()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                DataGridViewCellCollection Row = Grid.Rows[0].Cells;
                // A span of 3 from cell 0 is overlapped by a span of 10 from cell 2. The second
                // span removes the first, leaving cell 0 unspanned, and is cut at the last column:
                // with 5 columns it covers cells 2 to 4, a span of 5 - 2 = 3.
                Grid.SpanCells((FormCell)Row[0], 3);
                Grid.SpanCells((FormCell)Row[2], 10);
                Assert.Equal(1, ((FormCell)Row[0]).ColSpan);
                Assert.False(((FormCell)Row[0]).FirstSpanCell || ((FormCell)Row[1]).InnerSpanCell);
                Assert.Equal(Grid.ColumnCount - 2, ((FormCell)Row[2]).ColSpan);
                Assert.True(((FormCell)Row[Grid.ColumnCount - 1]).LastSpanCell);
            }
        }

        [Fact]
        public void BlankIdFindsNoCell()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                ((FormCell)Grid.Rows[2].Cells[1]).Id = "Visit";
                // An empty Id and an unknown Id both give null. Only the Id set on row 2, column 1
                // finds its cell.
                Assert.Null(Grid.FindCellById(""));
                Assert.Null(Grid.FindCellById("Other"));
                Assert.Same(Grid.Rows[2].Cells[1], Grid.FindCellById("Visit"));
            }
        }
    }
}
