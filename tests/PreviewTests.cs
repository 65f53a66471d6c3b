/*
 * Builds a small layout on the main form's grid and checks what the preview dialog builds from it.
 * The preview is reached through the menu and read from inside a `WhenShown` callback, since it is
 * shown modally. A second test drives `ExpressionEvaluator` directly, to show which joins of
 * variables and quoted literals it accepts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Anketa;
using MobiS;
using Xunit;

namespace FormEditor.Tests
{
    public class PreviewTests
    {
        private static void SetCell(EditorDataGrid Grid, int Row, int Col, EditorDataGrid.ControlTypeEnum Type, string Value, bool Expression = false)
        {
            FormCell Cell = (FormCell)Grid.Rows[Row].Cells[Col];
            Cell.ControlType = Type;
            Cell.Value = Value;
            // Labels get an empty `Id` and every other element gets "Q" followed by row and
            // column, so row 1, column 2 gives "Q12".
            Cell.Id = Type == EditorDataGrid.ControlTypeEnum.Label ? "" : "Q" + Row + Col;
            // Only the cells passed with `Expression` set are evaluated in the preview; the rest
            // show their text as typed.
            Cell.LabelType = Expression ? EditorDataGrid.LabelTypeEnum.Expression : EditorDataGrid.LabelTypeEnum.Text;
        }

        [Fact]
        public void PreviewShowsTheFormAsItIsFilledIn()
        {
            using (MainForm Form = Ui.StartMainForm())
            {
                EditorDataGrid Grid = Ui.Grid(Form);
                // The cells set below lie in rows 0 to 2 and columns 0 to 3.
                Grid.NewLayout(4, 3);
                SetCell(Grid, 0, 0, EditorDataGrid.ControlTypeEnum.Label, "Имя");
                SetCell(Grid, 0, 1, EditorDataGrid.ControlTypeEnum.Label, "Client.Name", true);
                // A quoted literal joined to a variable; the expected text "Цена: Price" shows how
                // `Good.Price` appears in the preview.
                SetCell(Grid, 0, 2, EditorDataGrid.ControlTypeEnum.Label, "\"Цена: \" + Good.Price", true);
                // An unknown variable is expected to show "!Ошибка!" rather than stop the preview.
                SetCell(Grid, 0, 3, EditorDataGrid.ControlTypeEnum.Label, "Client.Unknown", true);
                SetCell(Grid, 1, 0, EditorDataGrid.ControlTypeEnum.ComboBox, "a\r\nb\r\nc");
                SetCell(Grid, 1, 1, EditorDataGrid.ControlTypeEnum.ListBox, "x\r\ny\r\nz");
                SetCell(Grid, 1, 2, EditorDataGrid.ControlTypeEnum.CheckBox, "Согласен");
                ((FormCell)Grid.Rows[1].Cells[2]).MustBeFilled = true;
                SetCell(Grid, 1, 3, EditorDataGrid.ControlTypeEnum.Date, "");
                SetCell(Grid, 2, 0, EditorDataGrid.ControlTypeEnum.Object, "Товар");
                SetCell(Grid, 2, 1, EditorDataGrid.ControlTypeEnum.PlusMinusBox, "");
                SetCell(Grid, 2, 2, EditorDataGrid.ControlTypeEnum.Label, "Длинная надпись на две ячейки");
                // The covered cell has a font of its own; reading it must leave the element's font
                // usable.
                Grid.Rows[2].Cells[2].Style.Font = new Font(FontFamily.GenericSerif, 12f);
                Grid.Rows[2].Cells[3].Style.Font = new Font(FontFamily.GenericMonospace, 10f);
                // After the span, cell (2,3) is covered, so row 2 yields 3 elements and the whole
                // preview yields 4 + 4 + 3 = 11.
                Grid.SpanCells((FormCell)Grid.Rows[2].Cells[2], 2);

                List<Control> Controls = new List<Control>();
                // The callback must be registered before the click, because the modal preview
                // blocks the click until it closes. It copies the children first, since they are
                // read after the form has closed.
                Ui.WhenShown<PreviewForm>(delegate (PreviewForm Preview)
                {
                    foreach (Control Child in Ui.Find<AnketaControl>(Preview, "anketa").Controls)
                        Controls.Add(Child);
                    Preview.Close();
                });
                Ui.Click(Form, "menuPreview");

                // Index 10 is the last child, the spanned label from row 2.
                Assert.Equal(11, Controls.Count);
                Assert.Equal("Имя", Controls[0].Text);
                Assert.Equal("Клиент", Controls[1].Text);
                Assert.Equal("Цена: Price", Controls[2].Text);
                Assert.Equal("!Ошибка!", Controls[3].Text);
                Assert.Equal(new object[] { "a", "b", "c" }, ((ComboBox)Controls[4]).Items.Cast<object>().ToArray());
                Assert.Equal(new object[] { "x", "y", "z" }, ((MultiSelectListBox)Controls[5]).Items.ToArray());
                Assert.Equal(CheckState.Indeterminate, ((CheckBox)Controls[6]).CheckState);
                Assert.IsType<GridLabel>(Controls[10]);
                // The spanned label's width is both column widths less 2; columns of 100 and 80
                // give 178.
                Assert.Equal(Grid.Columns[2].Width + Grid.Columns[3].Width - 2, Controls[10].Width);
            }
        }

        [Fact]
        public void EvaluatorJoinsVariablesAndLiteralsAndRefusesAnythingElse()
        {
            ExpressionEvaluator<string> Eval = new ExpressionEvaluator<string>();
            Eval.SetVariable("Client.Name", "Клиент");
            Eval.SetVariable("Good.Price", "10");
            Assert.Equal("Клиент", Eval.Evaluate("Client.Name"));
            // Spaces around each `+` and around the whole text are allowed.
            Assert.Equal("Клиент: 10 руб.", Eval.Evaluate(" Client.Name + \": \" +Good.Price+\" руб.\" "));
            // The refused cases are an unknown variable, an empty text, an unclosed quote, two
            // operands with no `+`, and a `+` at the end or the start.
            foreach (string Bad in new string[] { "Client.Debt", "", "\"open", "Client.Name Good.Price", "Client.Name +", "+ Client.Name" })
                Assert.ThrowsAny<Exception>(() => Eval.Evaluate(Bad));
        }
    }
}
