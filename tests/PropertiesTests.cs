/*
 * Opens each element's property dialog through a double-click on a grid cell. The dialogs are then
 * filled in through a `WhenShown` callback that is always registered before the double-click. The
 * callback clicks OK or Cancel, and the tests check what reached the cell, or what survived a save
 * and reopen. One test nests a second callback to catch the message box shown over a dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FormEditor.Tests
{
    public class PropertiesTests
    {
        [Fact]
        public void DoubleClickOpensTheDialogOfEachElementType()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                FormCell Cell = (FormCell)Grid.Rows[0].Cells[0];
                // Index i must match the numeric value of `ControlTypeEnum`; two consecutive types
                // share `ControlProperties`.
                Type[] Dialogs = { typeof(LabelProperties), typeof(TextBoxProperties), typeof(CheckBoxProperties), typeof(ControlProperties),
                    typeof(ControlProperties), typeof(DateProperties), typeof(ObjectProperties), typeof(PlusMinusBoxProperties) };
                for (int i = 0; i < Dialogs.Length; i++)
                {
                    Cell.ControlType = (EditorDataGrid.ControlTypeEnum)i;
                    Type Shown = null;
                    // A new callback is needed on each pass, because the timer behind `WhenShown`
                    // disposes itself after its first match.
                    Ui.WhenShown<Form>(delegate (Form Dialog)
                    {
                        Shown = Dialog.GetType();
                        // Cancel closes the dialog without changing the cell; if no dialog opens,
                        // `Shown` stays null and the assert fails.
                        Dialog.CancelButton.PerformClick();
                    });
                    Ui.DoubleClick(Grid, Cell);
                    Assert.Equal(Dialogs[i], Shown);
                }
            }
        }

        [Fact]
        public void TextBoxPropertiesAreKeptThroughSaveAndOpen()
        {
            // The same file is written by one main form and read by a second, new one, so the
            // asserted values can only come from the file.
            string FileName = Path.GetTempFileName();
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                FormCell Cell = (FormCell)Grid.Rows[1].Cells[1];
                Cell.ControlType = EditorDataGrid.ControlTypeEnum.TextBox;
                Ui.WhenShown<TextBoxProperties>(delegate (TextBoxProperties Dialog)
                {
                    Ui.Find<TextBox>(Dialog, "textValue").Text = "Client.Name";
                    // Checking the expression box is expected to set `LabelType` to `Expression`
                    // on the cell.
                    Ui.Find<CheckBox>(Dialog, "checkExpression").Checked = true;
                    Ui.Find<TextBox>(Dialog, "textId").Text = "Name";
                    Ui.Find<CheckBox>(Dialog, "checkMultiLine").Checked = true;
                    Ui.Find<CheckBox>(Dialog, "checkNumeric").Checked = true;
                    Ui.Find<Button>(Dialog, "buttonOK").PerformClick();
                });
                Ui.DoubleClick(Grid, Cell);
                Assert.Equal("Name", Cell.Id);
                Grid.SaveLayout(FileName);
            }
            using (MainForm Form = Ui.StartMainForm())
            {
                Ui.Grid(Form).LoadLayout(FileName);
                FormCell Cell = (FormCell)Ui.Grid(Form).Rows[1].Cells[1];
                Assert.Equal(EditorDataGrid.ControlTypeEnum.TextBox, Cell.ControlType);
                Assert.Equal("Client.Name", Cell.Value);
                Assert.Equal(EditorDataGrid.LabelTypeEnum.Expression, Cell.LabelType);
                Assert.Equal("Name", Cell.Id);
                // `MustBeFilled` was never touched, so it must come back false.
                Assert.True(Cell.MultiLine && Cell.Numeric && !Cell.MustBeFilled);
            }
            File.Delete(FileName);
        }

        [Fact]
        public void NumberDialogTakesTypedLengthsAndKeepsLengthsOffTheList()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                FormCell Cell = (FormCell)Grid.Rows[0].Cells[0];
                Cell.ControlType = EditorDataGrid.ControlTypeEnum.PlusMinusBox;
                // The starting state is Length 9 with Precision 0.
                Cell.Length = 9;
                Cell.Precision = 0;
                Ui.WhenShown<PlusMinusBoxProperties>(delegate (PlusMinusBoxProperties Dialog)
                {
                    // The first round changes only the value and expects the Length of 9 to come
                    // back unchanged.
                    Ui.Find<TextBox>(Dialog, "textValue").Text = "5";
                    Ui.Find<Button>(Dialog, "buttonOK").PerformClick();
                });
                Ui.DoubleClick(Grid, Cell);
                Assert.Equal("5", Cell.Value);
                Assert.Equal(9, Cell.Length);

                Ui.WhenShown<PlusMinusBoxProperties>(delegate (PlusMinusBoxProperties Dialog)
                {
                    // Length is expected to be the integer part plus the fractional part, so 8 and
                    // 2 give 10, with Precision 2.
                    Ui.Find<ComboBox>(Dialog, "comboIntegerPartLength").Text = "8";
                    Ui.Find<ComboBox>(Dialog, "comboFractionalPartLength").Text = "2";
                    Ui.Find<Button>(Dialog, "buttonOK").PerformClick();
                });
                Ui.DoubleClick(Grid, Cell);
                Assert.Equal(10, Cell.Length);
                Assert.Equal(2, Cell.Precision);
            }
        }

        [Fact]
        public void IdOfAnotherElementIsRefused()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                FormCell Other = (FormCell)Grid.Rows[0].Cells[0];
                Other.ControlType = EditorDataGrid.ControlTypeEnum.Date;
                // Another element already owns the `Id` "Visit", which the checkbox below then
                // tries to take.
                Other.Id = "Visit";
                FormCell Cell = (FormCell)Grid.Rows[0].Cells[1];
                Cell.ControlType = EditorDataGrid.ControlTypeEnum.CheckBox;

                string Message = null;
                bool StillOpen = false;
                Ui.WhenShown<CheckBoxProperties>(delegate (CheckBoxProperties Dialog)
                {
                    // This callback is registered inside the dialog's callback, so it finds the
                    // message box opened over the dialog; `WhenShown` searches the newest forms
                    // first.
                    Ui.WhenShown<Form>(delegate (Form Box)
                    {
                        // The message box caption is the text checked later.
                        Message = Box.Text;
                        Box.Close();
                    });
                    TextBox Id = Ui.Find<TextBox>(Dialog, "textId");
                    Id.Text = "Visit";
                    // Focus must sit in the `Id` box so that `Press`, by moving focus to OK,
                    // validates it.
                    Id.Focus();
                    Ui.Press(Ui.Find<Button>(Dialog, "buttonOK"));
                    // `StillOpen` being true shows that the refused `Id` kept the dialog open
                    // instead of letting OK close it.
                    StillOpen = Dialog.Visible;
                    Ui.Find<Button>(Dialog, "buttonCancel").PerformClick();
                });
                Ui.DoubleClick(Grid, Cell);
                Assert.True(StillOpen);
                Assert.Equal("Ошибка", Message);
                // After Cancel, the cell keeps its empty `Id`.
                Assert.Equal("", Cell.Id);
            }
        }
    

        [Fact]
        public void VariablesButtonInsertsNamesAtTheCaret()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                FormCell Cell = (FormCell)Grid.Rows[0].Cells[0];
                // A fresh cell opens `LabelProperties`, the dialog at index 0 in the first test.
                Ui.WhenShown<LabelProperties>(delegate (LabelProperties Dialog)
                {
                    TextBox Text = Ui.Find<TextBox>(Dialog, "textValue");
                    ButtonVariableList Variables = Ui.Find<ButtonVariableList>(Dialog, "buttonVariables");
                    Text.Text = "Клиент: , цена";
                    // The caret is put after "Клиент: " (6 letters, a colon and a space, 8
                    // characters in all), so the first name is inserted before the comma.
                    Text.Select(8, 0);
                    Variables.ContextMenu.MenuItems.Cast<MenuItem>().First(Item => Item.Text == "Наименование клиента").PerformClick();
                    Text.Select(Text.Text.Length, 0);
                    // The caret is moved to the end first, so the second name is appended after
                    // "цена" with no space.
                    Variables.ContextMenu.MenuItems.Cast<MenuItem>().First(Item => Item.Text == "Price").PerformClick();
                    Ui.Find<Button>(Dialog, "buttonOK").PerformClick();
                });
                Ui.DoubleClick(Grid, Cell);
                // The menu items show captions but insert variable names: "Наименование клиента"
                // gives `Client.Name` and "Price" gives `Good.Price`.
                Assert.Equal("Клиент: Client.Name, ценаGood.Price", Cell.Value);
            }
        }
    }
}
