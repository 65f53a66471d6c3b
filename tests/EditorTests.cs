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
                Assert.True(Grid.BeginEdit(true));
                Assert.IsType<CellControl>(Grid.EditingControl);
            }
        }

        [Fact]
        public void NewLayoutTakesSizeFromDialog()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                Ui.WhenShown<MaketParametersForm>(delegate (MaketParametersForm Dialog)
                {
                    Ui.Find<TextBox>(Dialog, "textColumnCount").Text = "3";
                    Ui.Find<TextBox>(Dialog, "textRowCount").Text = "2";
                    Ui.Find<Button>(Dialog, "buttonOK").PerformClick();
                });
                Ui.Click(Form, "menuNew");
                Assert.Equal(3, Ui.Grid(Form).ColumnCount);
                Assert.Equal(2, Ui.Grid(Form).RowCount);
            }
        }
    

        [Fact]
        public void TypedTextIsCommittedToCell()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                FormCell Cell = (FormCell)Grid.Rows[1].Cells[2];
                Ui.Select(Grid, Cell);
                Grid.BeginEdit(true);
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
                string[] Items = { "menuTextBox", "menuCheckBox", "menuComboBox", "menuListBox", "menuDate", "menuObject", "menuPlusMinusBox", "menuLabel" };
                EditorDataGrid.ControlTypeEnum[] Types = { EditorDataGrid.ControlTypeEnum.TextBox, EditorDataGrid.ControlTypeEnum.CheckBox,
                    EditorDataGrid.ControlTypeEnum.ComboBox, EditorDataGrid.ControlTypeEnum.ListBox, EditorDataGrid.ControlTypeEnum.Date,
                    EditorDataGrid.ControlTypeEnum.Object, EditorDataGrid.ControlTypeEnum.PlusMinusBox, EditorDataGrid.ControlTypeEnum.Label };
                for (int i = 0; i < Items.Length; i++)
                {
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
                Ui.Select(Grid, Row[1], Row[3]);
                Ui.Click(Form, "menuMerge");
                FormCell First = (FormCell)Row[1];
                Assert.Equal(3, First.ColSpan);
                Assert.True(First.FirstSpanCell);
                Assert.True(((FormCell)Row[2]).InnerSpanCell);
                Assert.True(((FormCell)Row[3]).LastSpanCell);
                Assert.Same(First, ((FormCell)Row[3]).SpanCell);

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
                Ui.WhenShown<Form>(delegate (Form Dialog)
                {
                    foreach (Control List in Dialog.Controls)
                        if (List is ListBox && ((ListBox)List).Items.Contains("12"))
                            ((ListBox)List).SelectedItem = "12";
                    Dialog.AcceptButton.PerformClick();
                });
                Ui.Click(Form, "menuFont");
                Assert.Equal(DataGridViewAdvancedCellBorderStyle.Single, Cell.Border.Top);
                Assert.Equal(DataGridViewAdvancedCellBorderStyle.Single, Cell.Border.Bottom);
                Assert.Equal(DataGridViewContentAlignment.BottomRight, Cell.Style.Alignment);
                Assert.Equal(12f, Cell.Style.Font.Size);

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
                Ui.Click(Form, "menuCheckBox");
                Ui.Select(Grid, Grid.Rows[0].Cells[1]);
                Ui.Click(Form, "menuDate");
                Ui.Click(Form, "menuUndo");
                Assert.Equal(EditorDataGrid.ControlTypeEnum.Label, ((FormCell)Grid.Rows[0].Cells[1]).ControlType);
                Assert.Equal(EditorDataGrid.ControlTypeEnum.CheckBox, ((FormCell)Grid.Rows[0].Cells[0]).ControlType);
            }
        }
    }
}
