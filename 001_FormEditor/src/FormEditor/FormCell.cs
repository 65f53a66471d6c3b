/*
 * Paints each grid cell as a preview of a form element and stores that element's layout and input
 * settings. The settings include control type, per-edge borders, a horizontal column span, an
 * identifier and value flags. The cell keeps them in plain fields and draws its own borders,
 * background, a mock control and text. A span is held together by shared state: the head cell and
 * the cells after it carry position flags, and the SpanCell field points to the head. Paint,
 * DrawText, DrawControl and OnDoubleClick take the head's settings and rectangles from that
 * pointer. ExportToXml writes the settings as XML attributes, leaving out defaults, and
 * ImportFromXml reads them back, falling back to those defaults when an attribute is missing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;

namespace FormEditor
{
    /// <summary>
    /// Each instance is one cell of the form layout. Paint, PaintBorder and AdjustCellBorderStyle
    /// cast neighbouring cells to FormCell, so every cell in the owning grid is expected to be of
    /// this type.
    /// </summary>
    class FormCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// Backing field for ControlType. It is kept separate so the setter can tell a real change
        /// from a repeated assignment.
        /// </summary>
        private EditorDataGrid.ControlTypeEnum controlTypeHolder;

        /// <summary>
        /// Changing the control type also resets Value to a starting text that suits the new type.
        /// ComboBox, ListBox and PlusMinusBox keep the current Value, because the switch has no
        /// assignment for them.
        /// </summary>
        public EditorDataGrid.ControlTypeEnum ControlType
        {
            get { return controlTypeHolder; }

            set
            {
                // Assigning the same type again returns here, so the cell's existing text is not
                // replaced by the type's starting text.
                if (value == controlTypeHolder) return;
                controlTypeHolder = value;
                switch (controlTypeHolder)
                {
                    case EditorDataGrid.ControlTypeEnum.Label:
                        Value = "";
                        break;
                    case EditorDataGrid.ControlTypeEnum.TextBox:
                        Value = "";
                        break;
                    case EditorDataGrid.ControlTypeEnum.CheckBox:
                        Value = "";
                        break;
                    case EditorDataGrid.ControlTypeEnum.Date:
                        // Shows today's date as a sample, using the current culture's short date
                        // pattern.
                        Value = DateTime.Now.ToString("d");
                        break;
                    case EditorDataGrid.ControlTypeEnum.ComboBox:
                    // No reset for these two types: the existing Value stays in place.
                    case EditorDataGrid.ControlTypeEnum.ListBox:
                        break;
                    case EditorDataGrid.ControlTypeEnum.Object:
                        Value = "Товар";
                        break;
                }
            }
        }
        /// <summary>
        /// Head cell of the span this cell belongs to. Inner and last cells read the control type,
        /// style, value, Id and MultiLine setting through it. Paint also dereferences it for the
        /// first cell, so it must be set whenever any of the three span flags below is true.
        /// </summary>
        public FormCell SpanCell = null;
        /// <summary>
        /// Position flags within a horizontal span: first is the head, inner covers the middle
        /// columns, last is the right end. All three false means a standalone cell. They decide
        /// which edges are dropped in AdjustCellBorderStyle and erased in PaintBorder.
        /// </summary>
        public bool FirstSpanCell = false;
        public bool InnerSpanCell = false;
        public bool LastSpanCell = false;
        /// <summary>
        /// Per-cell border settings. Every cell has its own instance, because AdjustCellBorderStyle
        /// changes both this cell's Border and its neighbours' Borders. PaintBorder draws Single
        /// edges in black and handles None edges as grid or background lines.
        /// </summary>
        public DataGridViewAdvancedBorderStyle Border = new DataGridViewAdvancedBorderStyle();
        /// <summary>
        /// Number of columns the head covers, counting itself. GetTextRect and GetContentRect add
        /// the widths of the next ColSpan - 1 columns. ExportToXml writes it only when it is
        /// greater than 1.
        /// </summary>
        public int ColSpan = 1;
        /// <summary>
        /// An empty Id means none. ExportToXml leaves the attribute out and, for a non-label head
        /// or standalone cell, adds a warning. ListBox previews with a non-Text label type show it
        /// in angle brackets.
        /// </summary>
        public string Id = "";
        /// <summary>
        /// An Expression value makes the text and text box previews wrap the shown value in angle
        /// brackets. Any value other than Text is written to XML.
        /// </summary>
        public EditorDataGrid.LabelTypeEnum LabelType;

        /// <summary>
        /// Flags read by the previews and the XML code: MultiLine lets a text box preview fill the
        /// content height. All three booleans are exported only when true. QueryText is exported
        /// only for Object cells.
        /// </summary>
        public bool MultiLine = false;
        public bool MustBeFilled = false;
        public bool Numeric = false;
        public string QueryText = "";

        /// <summary>
        /// Length and Precision are exported only for PlusMinusBox cells. ImportFromXml restores
        /// these defaults, 6 and 2, when the Length attribute is absent.
        /// </summary>
        public int Length = 6;
        public int Precision = 2;

        /// <summary>
        /// Value is set to an empty string before ControlType. If Label equals the backing field's
        /// initial value, the setter returns early and leaves Value untouched.
        /// </summary>
        public FormCell()
            : base()
        {
            this.Style.Format = "s";
            this.Value = "";
            ControlType = EditorDataGrid.ControlTypeEnum.Label;
        }
        /// <summary>
        /// The cast throws InvalidCastException if the grid's current editing control is not a
        /// CellControl.
        /// </summary>
        public override void InitializeEditingControl(int RowIndex, object InitialFormattedValue, DataGridViewCellStyle DataGridViewCellStyle)
        {
            // Mono's DataGridViewTextBoxCell would put its own text box in place of CellControl, so
            // the base is not called; the grid hands CellControl its DataGridView and text.

            CellControl EditingDataGridViewTextBox = (CellControl)DataGridView.EditingControl;
        }
        /// <summary>
        /// Tells the grid to create a CellControl when the user starts editing this cell.
        /// </summary>
        public override Type EditType
        {
            get { return typeof(CellControl); }
        }
        /// <summary>
        /// Values are always treated as strings. New rows start with an empty string, which matches
        /// what the constructor sets.
        /// </summary>
        public override Type ValueType
        {
            get { return typeof(string); }
        }
        public override object DefaultNewRowValue
        {
            get { return ""; }
        }
        /// <summary>
        /// Returns the rectangle DrawText paints into. Paint calls it on the span head with the
        /// head itself, so this and Cell are the same cell. If the display rectangle is narrower
        /// than the column, the missing part dw is moved back to the left. Example: a column 100 px
        /// wide shown as 60 px at X 0 gives dw 40, X -40 and Width 100. The rectangle is then
        /// widened over the span and trimmed per control type.
        /// </summary>
        public Rectangle GetTextRect(FormCell Cell)
        {
            Rectangle rect = this.DataGridView.GetCellDisplayRectangle(Cell.ColumnIndex, Cell.RowIndex, false);
            int dw = Cell.OwningColumn.Width - rect.Width;
            rect.X = rect.X - dw;
            rect.Width = rect.Width + dw;
            // Adds the widths of the columns the span covers after the head, and stops at the
            // row's last cell. Example: a head in column 2 with ColSpan 3 adds the widths of
            // columns 3 and 4.
            for (int i = Cell.ColumnIndex + 1; i < this.ColumnIndex + Cell.ColSpan; i++)
                if (i < this.OwningRow.Cells.Count)
                    rect.Width = rect.Width + this.OwningRow.Cells[i].OwningColumn.Width;
            StringAlignment HAlign = this.GetHAlignment(this.InheritedStyle);
            switch (ControlType)
            {
                // The checkbox image is drawn at the content's left edge. For Near and Center
                // alignment the text starts one image width further right. The width is reduced by
                // the image's height.
                case EditorDataGrid.ControlTypeEnum.CheckBox:
                    rect.Width = rect.Width - FormCellRes.CheckBox.Height;
                    switch (HAlign)
                    {
                        case StringAlignment.Near:
                        case StringAlignment.Center:
                            rect.X = rect.X + FormCellRes.CheckBox.Width;
                            break;
                        case StringAlignment.Far:
                            break;
                    }
                    break;
                // A zero-size rectangle makes DrawText return at once. These previews draw their
                // own text inside their frames: DrawTextBox and DrawComboBox draw the value, and
                // DrawListBox draws the label data.
                case EditorDataGrid.ControlTypeEnum.TextBox:
                case EditorDataGrid.ControlTypeEnum.ComboBox:
                case EditorDataGrid.ControlTypeEnum.ListBox:
                    rect.Width = 0;
                    rect.Height = 0;
                    break;
                case EditorDataGrid.ControlTypeEnum.Date:
                case EditorDataGrid.ControlTypeEnum.Object:
                case EditorDataGrid.ControlTypeEnum.PlusMinusBox:
                    // Reserves 20 px on the right for the button that the Date, Object and
                    // PlusMinusBox previews draw roughly 18 px in from the right edge.
                    rect.Width = rect.Width - 20;
                    break;
                // Labels use the whole widened rectangle for their text.
                case EditorDataGrid.ControlTypeEnum.Label:
                    break;
            }
            return (rect);
        }
        /// <summary>
        /// Rectangle for the mock control: the head's display rectangle widened over the spanned
        /// columns the same way as in GetTextRect. It has no dw correction and no per-type
        /// trimming. DrawControl and the Draw*Box methods inset it further.
        /// </summary>
        public Rectangle GetContentRect(FormCell Cell)
        {
            Rectangle Rect = this.DataGridView.GetCellDisplayRectangle(Cell.ColumnIndex, Cell.RowIndex, false);
            for (int i = Cell.ColumnIndex + 1; i < this.ColumnIndex + Cell.ColSpan; i++)
                if (i < this.OwningRow.Cells.Count)
                    Rect.Width = Rect.Width + this.OwningRow.Cells[i].OwningColumn.Width;
            return (Rect);
        }
        /// <summary>
        /// Makes each shared edge belong to exactly one cell. The grid's input styles are ignored,
        /// and the returned value is this cell's own Border after it has been changed. A Single
        /// left or top edge is handed to the neighbour to the left or above, as that neighbour's
        /// right or bottom edge. Edges inside a span are dropped. After the call, a Single left or
        /// top edge stays on a cell only in column 0 or row 0.
        /// </summary>
        public override DataGridViewAdvancedBorderStyle AdjustCellBorderStyle(DataGridViewAdvancedBorderStyle dataGridViewAdvancedBorderStyleInput, DataGridViewAdvancedBorderStyle dataGridViewAdvancedBorderStylePlaceholder, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            if (this.Border.Left == DataGridViewAdvancedCellBorderStyle.Single)
            {
                // Inside a span the left edge would split the merged cell, so it is cleared
                // instead of being passed on.
                if (this.InnerSpanCell || this.LastSpanCell)
                {
                    this.Border.Left = DataGridViewAdvancedCellBorderStyle.None;
                }
                else
                {
                    // In column 0 there is no neighbour to the left, so the Single left edge stays
                    // here and PaintBorder draws it.
                    if (this.ColumnIndex > 0)
                    {
                        FormCell LeftCell = (FormCell)this.OwningRow.Cells[this.ColumnIndex - 1];
                        LeftCell.Border.Right = DataGridViewAdvancedCellBorderStyle.Single;
                        // The neighbour is adjusted right away, so its own Single left or top
                        // edges are passed on in turn, possibly across several cells.
                        LeftCell.AdjustCellBorderStyle(LeftCell.Border, LeftCell.Border, false, false, false, false);
                        this.Border.Left = DataGridViewAdvancedCellBorderStyle.None;
                    }
                }
            }

            if (this.Border.Top == DataGridViewAdvancedCellBorderStyle.Single)
            {
                // In row 0 the top edge stays on this cell. Otherwise it becomes the bottom edge
                // of the cell directly above.
                if (this.RowIndex > 0)
                {
                    FormCell UpCell = (FormCell)this.DataGridView.Rows[this.RowIndex - 1].Cells[this.ColumnIndex];
                    UpCell.Border.Bottom = DataGridViewAdvancedCellBorderStyle.Single;
                    UpCell.AdjustCellBorderStyle(UpCell.Border, UpCell.Border, false, false, false, false);
                    this.Border.Top = DataGridViewAdvancedCellBorderStyle.None;
                }
            }

            // Right edges of the first and inner span cells would lie inside the merged area. Only
            // the last cell keeps its right edge.
            if (this.Border.Right == DataGridViewAdvancedCellBorderStyle.Single)
                if (this.InnerSpanCell || this.FirstSpanCell)
                    this.Border.Right = DataGridViewAdvancedCellBorderStyle.None;

            return (this.Border);
        }
        /// <summary>
        /// Draws the borders itself and ignores advancedBorderStyle, going by this.Border instead.
        /// In the first pass, None edges get a grid-coloured line on the right and bottom, and a
        /// background-coloured line on the left and top. In the second pass, Single edges are drawn
        /// in black 1 px lines over them.
        /// </summary>
        protected override void PaintBorder(Graphics graphics, Rectangle clipBounds, Rectangle bounds, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle)
        {
            Pen GridPen = new Pen(this.DataGridView.GridColor, 1.0f);
            Pen BackPen = null;
            // The erasing pen follows the selection state, so erased lines blend into a selected
            // cell's background.
            if ((this.State & DataGridViewElementStates.Selected) != 0) BackPen = new Pen(cellStyle.SelectionBackColor, 1.0f);
            else BackPen = new Pen(cellStyle.BackColor, 1.0f);

            if (Border.Right == DataGridViewAdvancedCellBorderStyle.None)
            {
                // Between spanned cells the right grid line is painted over in the background
                // colour, so the span looks like one cell. The line stops 2 px above the bottom,
                // which keeps the bottom grid line visible.
                if (this.FirstSpanCell || this.InnerSpanCell)
                    graphics.DrawLine(BackPen, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 2);
                else
                    graphics.DrawLine(GridPen, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1);
            }
            // The left pixel column is erased, except for inner and last span cells, where the
            // previous cell's right-side handling already covers the join.
            if (Border.Left == DataGridViewAdvancedCellBorderStyle.None)
                if (!this.LastSpanCell)
                    if (!this.InnerSpanCell)
                        graphics.DrawLine(BackPen, bounds.Left, bounds.Top, bounds.Left, bounds.Bottom - 2);

            if (Border.Bottom == DataGridViewAdvancedCellBorderStyle.None)
                graphics.DrawLine(GridPen, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);

            if (Border.Top == DataGridViewAdvancedCellBorderStyle.None)
                graphics.DrawLine(BackPen, bounds.Left, bounds.Top, bounds.Right - 2, bounds.Top);

            GridPen.Dispose();
            BackPen.Dispose();

            Pen FormBorderPen = new Pen(Color.Black, 1.0f);
            // A black left edge is drawn only by standalone cells and span heads, never inside a
            // span.
            if (Border.Left == DataGridViewAdvancedCellBorderStyle.Single)
                if (!this.InnerSpanCell)
                    if (!this.LastSpanCell)
                        graphics.DrawLine(FormBorderPen, bounds.Left, bounds.Top, bounds.Left, bounds.Bottom - 1);
            if (Border.Top == DataGridViewAdvancedCellBorderStyle.Single)
                graphics.DrawLine(FormBorderPen, bounds.Left, bounds.Top, bounds.Right - 1, bounds.Top);
            if (Border.Right == DataGridViewAdvancedCellBorderStyle.Single)
                graphics.DrawLine(FormBorderPen, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1);
            if (Border.Bottom == DataGridViewAdvancedCellBorderStyle.Single)
                graphics.DrawLine(FormBorderPen, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);

            // This is skipped for the last row and last column, which have no cell below or to the
            // right. When the cell below has a Single right edge and the cell to the right has a
            // Single bottom edge, a short line is drawn at this cell's bottom-right corner. It
            // joins those two black edges where they meet.
            if (this.RowIndex < this.DataGridView.RowCount - 1)
                if (this.ColumnIndex < this.DataGridView.ColumnCount - 1)
                {
                    FormCell DownCell = (FormCell)(this.DataGridView.Rows[this.RowIndex + 1].Cells[this.ColumnIndex]);
                    FormCell RightCell = (FormCell)(this.OwningRow.Cells[this.ColumnIndex + 1]);

                    if ((DownCell.Border.Right == DataGridViewAdvancedCellBorderStyle.Single) &&
                        (RightCell.Border.Bottom == DataGridViewAdvancedCellBorderStyle.Single))
                        graphics.DrawLine(FormBorderPen, bounds.Right - 1, bounds.Bottom - 1, bounds.Right, bounds.Bottom);
                }

            FormBorderPen.Dispose();

        }
        /// <summary>
        /// Draws the cell text with the style's alignment. A zero width or height, as GetTextRect
        /// returns for TextBox, ComboBox and ListBox, skips drawing. TextRect spans the whole
        /// merged area from the head. Each inner or last cell therefore draws the head's formatted
        /// text, and Paint's clip keeps each cell to its own slice, so the pieces line up into one
        /// string.
        /// </summary>
        protected void DrawText(Graphics graphics, Rectangle TextRect, DataGridViewCellStyle ActiveStyle, object formattedValue)
        {
            if (TextRect.Width == 0) return;
            if (TextRect.Height == 0) return;

            StringFormat format = new StringFormat();
            format.LineAlignment = GetVAlignment(ActiveStyle);
            format.Alignment = GetHAlignment(ActiveStyle);

            if (this.InnerSpanCell || this.LastSpanCell)
            {
                Brush FormattedValueBrush = new SolidBrush(ActiveStyle.ForeColor);
                string Value = this.SpanCell.FormattedValue.ToString();
                if (LabelType == EditorDataGrid.LabelTypeEnum.Expression)
                    Value = "<" + Value + ">";
                graphics.DrawString(Value, ActiveStyle.Font, FormattedValueBrush, TextRect, format);
                FormattedValueBrush.Dispose();
            }
            else
            {
                Brush FormattedValueBrush = new SolidBrush(ActiveStyle.ForeColor);
                string Value = formattedValue.ToString();
                if (LabelType == EditorDataGrid.LabelTypeEnum.Expression)
                    Value = "<" + Value + ">";
                graphics.DrawString(Value, ActiveStyle.Font, FormattedValueBrush, TextRect, format);
                FormattedValueBrush.Dispose();
            }
            format.Dispose();
        }
        /// <summary>
        /// Maps the vertical part of a DataGridViewContentAlignment to a StringAlignment: Top gives
        /// Near, Middle gives Center and Bottom gives Far. CheckBox cells are always centred
        /// vertically, and any other value, such as NotSet, gives Near.
        /// </summary>
        protected StringAlignment GetVAlignment(DataGridViewCellStyle ActiveStyle)
        {
            if (this.ControlType == EditorDataGrid.ControlTypeEnum.CheckBox)
                return (StringAlignment.Center);

            if (this.ControlType == EditorDataGrid.ControlTypeEnum.CheckBox)
                return (StringAlignment.Center);

            DataGridViewContentAlignment Align = ActiveStyle.Alignment;

            switch (Align)
            {
                case DataGridViewContentAlignment.TopLeft:
                case DataGridViewContentAlignment.TopRight:
                case DataGridViewContentAlignment.TopCenter:
                    return (StringAlignment.Near);

                case DataGridViewContentAlignment.MiddleLeft:
                case DataGridViewContentAlignment.MiddleCenter:
                case DataGridViewContentAlignment.MiddleRight:
                    return (StringAlignment.Center);

                case DataGridViewContentAlignment.BottomLeft:
                case DataGridViewContentAlignment.BottomRight:
                case DataGridViewContentAlignment.BottomCenter:
                    return (StringAlignment.Far);

                default:
                    return (StringAlignment.Near);
            }
        }
        /// <summary>
        /// Maps the horizontal part: Left gives Near, Center gives Center and Right gives Far.
        /// Example: MiddleRight gives Far here and Center in GetVAlignment. CheckBox cells are
        /// always Near, and an unlisted alignment falls back to Center.
        /// </summary>
        protected StringAlignment GetHAlignment(DataGridViewCellStyle ActiveStyle)
        {
            if (this.ControlType == EditorDataGrid.ControlTypeEnum.CheckBox)
                return (StringAlignment.Near);

            if (this.ControlType == EditorDataGrid.ControlTypeEnum.CheckBox)
                return (StringAlignment.Near);

            DataGridViewContentAlignment Align = ActiveStyle.Alignment;

            switch (Align)
            {
                case DataGridViewContentAlignment.TopCenter:
                case DataGridViewContentAlignment.MiddleCenter:
                case DataGridViewContentAlignment.BottomCenter:
                    return (StringAlignment.Center);

                case DataGridViewContentAlignment.TopLeft:
                case DataGridViewContentAlignment.MiddleLeft:
                case DataGridViewContentAlignment.BottomLeft:
                    return (StringAlignment.Near);

                case DataGridViewContentAlignment.TopRight:
                case DataGridViewContentAlignment.MiddleRight:
                case DataGridViewContentAlignment.BottomRight:
                    return (StringAlignment.Far);

                default:
                    return (StringAlignment.Center);
            }
        }
        /// <summary>
        /// Draws the checkbox image at the content's left edge, centred vertically. Example: with
        /// content at Y 40, 22 px high, and an image 13 px high, Y is 40 + 11 - 6 = 45.
        /// </summary>
        protected void DrawCheckBox(Graphics graphics, Rectangle ContentRect, DataGridViewCellStyle cellStyle)
        {
            Image Img = FormCellRes.CheckBox;
            Rectangle Rect = new Rectangle(ContentRect.X, 0, Img.Width, Img.Height);
            Rect.X = ContentRect.X;
            Rect.Y = ContentRect.Y + ContentRect.Height / 2 - Rect.Height / 2;
            graphics.DrawImage(Img, Rect);
        }
        /// <summary>
        /// Draws a sunken list frame over nearly the full content height. Four system colours are
        /// used, from the outer dark top-left and inner darker lines to the inner light and outer
        /// lightest bottom-right lines. It then fills the inside with the window colour and writes
        /// the preview text in a fixed 8 pt sans-serif font.
        /// </summary>
        protected void DrawListBox(Graphics graphics, Rectangle ContentRect, DataGridViewCellStyle cellStyle)
        {
            Rectangle Rect = ContentRect;
            Rect.Height = Rect.Height - 1;
            Rect.X = Rect.X + 1;
            Rect.Y = Rect.Y + 1;
            Rect.Width = Rect.Width - 4;

            Pen Pen = new Pen(SystemColors.ControlDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 3, Rect.Left, Rect.Top);
            graphics.DrawLine(Pen, Rect.Left, Rect.Top, Rect.Right - 1, Rect.Top);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlDarkDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 4, Rect.Left + 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Top + 1, Rect.Right - 2, Rect.Top + 1);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Bottom - 3);
            graphics.DrawLine(Pen, Rect.Right - 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Top + 1);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLightLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 2, Rect.Right, Rect.Bottom - 2);
            graphics.DrawLine(Pen, Rect.Right, Rect.Bottom - 2, Rect.Right, Rect.Top);

            Pen.Dispose();

            Brush WindowBrush = new SolidBrush(SystemColors.Window);
            graphics.FillRectangle(WindowBrush, Rect.Left + 2, Rect.Top + 2, Rect.Width - 3, Rect.Height - 5);
            WindowBrush.Dispose();

            Font DataFont = new Font(FontFamily.GenericSansSerif, 8.0f);
            Brush WindowTextBrush = new SolidBrush(SystemColors.ControlText);
            Rectangle DataRect = new Rectangle(Rect.X + 2, Rect.Y + 2, Rect.Width - 4, Rect.Height - 4);
            StringFormat DataFormat = new StringFormat();
            DataFormat.Alignment = StringAlignment.Near;
            DataFormat.LineAlignment = StringAlignment.Near;

            string LabelData = "";
            FormCell labelCell = (this);
            // Inner and last span cells take their label settings and text from the head, so every
            // slice shows the same content.
            if (this.InnerSpanCell || this.LastSpanCell)
                labelCell = (this.SpanCell);

            // For Text labels, each non-empty line of the value is trimmed and the lines are
            // rejoined with CRLF. Example: " a \r\n\r\nb" becomes "a\r\nb". A null Value leaves
            // the text empty, and other label types show the Id in angle brackets instead.
            if (labelCell.LabelType == EditorDataGrid.LabelTypeEnum.Text)
            {
                if (labelCell.Value != null)
                {
                    string[] Labels = labelCell.Value.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string Label in Labels)
                    {
                        if (LabelData.Length > 0)
                            LabelData = LabelData + "\r\n";
                        LabelData = LabelData + Label.Trim();
                    }
                }
            }
            else
                LabelData = "<" + labelCell.Id + ">";

            graphics.DrawString(LabelData, DataFont, WindowTextBrush, DataRect, DataFormat);

            WindowTextBrush.Dispose();
            DataFont.Dispose();
        }
        /// <summary>
        /// Draws a sunken text box and its value. A multi-line box (a setting read from the head
        /// for span cells) fills the content height less 1 px. A single-line box is fixed at 21 px
        /// and placed by the style's vertical alignment.
        /// </summary>
        protected void DrawTextBox(Graphics graphics, Rectangle ContentRect, DataGridViewCellStyle cellStyle)
        {
            Rectangle Rect = ContentRect;
            FormCell textBoxCell = (this);
            if (this.InnerSpanCell || this.LastSpanCell)
                textBoxCell = (this.SpanCell);

            if (textBoxCell.MultiLine)
                Rect.Height = Rect.Height - 1;
            else
                Rect.Height = 21;

            Rect.X = Rect.X + 1;
            Rect.Y = Rect.Y + 1;
            Rect.Width = Rect.Width - 4;

            // Example for Center: content at Y 100 that is 40 px high places a 21 px box at 100 +
            // 20 - 10 = 110. For Far, the box's bottom meets the content's bottom.
            switch (GetVAlignment(cellStyle))
            {
                case StringAlignment.Center:
                    Rect.Y = ContentRect.Y + ContentRect.Height / 2 - Rect.Height / 2;
                    break;
                case StringAlignment.Far:
                    Rect.Y = ContentRect.Bottom - Rect.Height;
                    break;
                case StringAlignment.Near:
                    break;
            }

            // Same four-colour sunken frame as DrawListBox: dark lines on the top and left, light
            // lines on the bottom and right, drawn outside-in.
            Pen Pen = new Pen(SystemColors.ControlDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 3, Rect.Left, Rect.Top);
            graphics.DrawLine(Pen, Rect.Left, Rect.Top, Rect.Right - 1, Rect.Top);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlDarkDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 4, Rect.Left + 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Top + 1, Rect.Right - 2, Rect.Top + 1);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Bottom - 3);
            graphics.DrawLine(Pen, Rect.Right - 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Top + 1);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLightLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 2, Rect.Right, Rect.Bottom - 2);
            graphics.DrawLine(Pen, Rect.Right, Rect.Bottom - 2, Rect.Right, Rect.Top);

            Pen.Dispose();

            Brush WindowBrush = new SolidBrush(SystemColors.Window);
            graphics.FillRectangle(WindowBrush, Rect.Left + 2, Rect.Top + 2, Rect.Width - 3, Rect.Height - 5);
            WindowBrush.Dispose();

            FormCell TextCell = this;
            if (this.InnerSpanCell || this.LastSpanCell)
                TextCell = this.SpanCell;

            Font DataFont = new Font(FontFamily.GenericSansSerif, 8.0f);
            Brush WindowTextBrush = new SolidBrush(SystemColors.ControlText);
            Rectangle DataRect = new Rectangle(Rect.X + 2, Rect.Y + 2, Rect.Width - 4, Rect.Height - 4);
            StringFormat DataFormat = new StringFormat();
            DataFormat.Alignment = StringAlignment.Near;
            DataFormat.LineAlignment = StringAlignment.Near;

            // Expression cells show the value in angle brackets, as DrawText does for plain text.
            if (TextCell.LabelType == EditorDataGrid.LabelTypeEnum.Expression)
                graphics.DrawString("<" + TextCell.Value.ToString() + ">", DataFont, WindowTextBrush, DataRect, DataFormat);
            else
                graphics.DrawString(TextCell.Value.ToString(), DataFont, WindowTextBrush, DataRect, DataFormat);

            WindowTextBrush.Dispose();
            DataFont.Dispose();
        }
        /// <summary>
        /// Draws a 21 px combo box preview: a sunken frame, plus a raised button about 18 px wide
        /// at the right that holds a downward triangle. The text is drawn in a 21 px narrower area,
        /// so it stays clear of the button.
        /// </summary>
        protected void DrawComboBox(Graphics graphics, Rectangle ContentRect, DataGridViewCellStyle cellStyle)
        {
            Rectangle Rect = ContentRect;
            Rect.Height = 21;
            Rect.X = Rect.X + 1;
            Rect.Y = Rect.Y + 1;
            Rect.Width = Rect.Width - 4;

            switch (GetVAlignment(cellStyle))
            {
                case StringAlignment.Center:
                    Rect.Y = ContentRect.Y + ContentRect.Height / 2 - Rect.Height / 2;
                    break;
                case StringAlignment.Far:
                    Rect.Y = ContentRect.Bottom - Rect.Height;
                    break;
                case StringAlignment.Near:
                    break;
            }

            Pen Pen = new Pen(SystemColors.ControlDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 3, Rect.Left, Rect.Top);
            graphics.DrawLine(Pen, Rect.Left, Rect.Top, Rect.Right - 1, Rect.Top);
            // These extra lines in each colour draw the raised 3D edges of the button inside the
            // right end of the frame.
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Bottom - 4, Rect.Right - 3, Rect.Bottom - 4);
            graphics.DrawLine(Pen, Rect.Right - 3, Rect.Bottom - 4, Rect.Right - 3, Rect.Top + 3);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlDarkDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 4, Rect.Left + 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Top + 1, Rect.Right - 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Bottom - 3, Rect.Right - 2, Rect.Bottom - 3);
            graphics.DrawLine(Pen, Rect.Right - 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Top + 3);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Bottom - 3);
            graphics.DrawLine(Pen, Rect.Right - 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Top + 2, Rect.Right - 3, Rect.Top + 2);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Top + 2, Rect.Right - 18, Rect.Bottom - 4);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLightLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 2, Rect.Right, Rect.Bottom - 2);
            graphics.DrawLine(Pen, Rect.Right, Rect.Bottom - 2, Rect.Right, Rect.Top);
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Top + 3, Rect.Right - 4, Rect.Top + 3);
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Top + 3, Rect.Right - 17, Rect.Bottom - 5);

            Pen.Dispose();

            Brush Brush = new SolidBrush(SystemColors.Control);
            graphics.FillRectangle(Brush, new Rectangle(Rect.Right - 16, Rect.Top + 4, 13, 13));
            Brush.Dispose();

            // Points at Right-13 and Right-6 on Top+9, with the tip at Right-10 on Top+13, form a
            // downward arrow inside the 13x13 button face.
            Point[] Triangle = new Point[3];

            Triangle[0] = new Point(Rect.Right - 13, Rect.Top + 9);
            Triangle[1] = new Point(Rect.Right - 6, Rect.Top + 9);
            Triangle[2] = new Point(Rect.Right - 10, Rect.Top + 13);

            Brush Brush2 = new SolidBrush(SystemColors.ControlText);
            graphics.FillPolygon(Brush2, Triangle);
            Brush2.Dispose();


            // The white text area is filled only up to 20 px short of the right edge, so it stops
            // before the button. The one-pixel strip at Right-2 repaints the gap between the
            // button and the frame.
            Brush = new SolidBrush(SystemColors.Window);
            graphics.FillRectangle(Brush, Rect.Left + 2, Rect.Top + 2, Rect.Width - 20, Rect.Height - 5);
            graphics.FillRectangle(Brush, Rect.Right - 2, Rect.Top + 2, 1, Rect.Height - 5);
            Brush.Dispose();

            FormCell TextCell = this;
            if (this.InnerSpanCell || this.LastSpanCell)
                TextCell = this.SpanCell;

            Font DataFont = new Font(FontFamily.GenericSansSerif, 8.0f);
            Brush WindowTextBrush = new SolidBrush(SystemColors.ControlText);

            Rectangle DataRect = new Rectangle(Rect.X + 2, Rect.Y + 2, Rect.Width - 21, Rect.Height - 4);
            StringFormat DataFormat = new StringFormat();
            DataFormat.Alignment = StringAlignment.Near;
            DataFormat.LineAlignment = StringAlignment.Near;

            if (TextCell.LabelType == EditorDataGrid.LabelTypeEnum.Expression)
                graphics.DrawString("<" + TextCell.Value.ToString() + ">", DataFont, WindowTextBrush, DataRect, DataFormat);
            else
                graphics.DrawString(TextCell.Value.ToString(), DataFont, WindowTextBrush, DataRect, DataFormat);
            WindowTextBrush.Dispose();
            DataFont.Dispose();
        }
        /// <summary>
        /// Draws the same frame and button as DrawComboBox, with a small calendar glyph on the
        /// button. No text is drawn here. DrawText later writes the date into the rectangle that
        /// GetTextRect narrowed by 20 px.
        /// </summary>
        protected void DrawDateBox(Graphics graphics, Rectangle ContentRect, DataGridViewCellStyle cellStyle)
        {
            Rectangle Rect = ContentRect;
            Rect.Height = 21;
            Rect.X = Rect.X + 1;
            Rect.Y = Rect.Y + 1;
            Rect.Width = Rect.Width - 4;

            switch (GetVAlignment(cellStyle))
            {
                case StringAlignment.Center:
                    Rect.Y = ContentRect.Y + ContentRect.Height / 2 - Rect.Height / 2;
                    break;
                case StringAlignment.Far:
                    Rect.Y = ContentRect.Bottom - Rect.Height;
                    break;
                case StringAlignment.Near:
                    break;
            }

            Pen Pen = new Pen(SystemColors.ControlDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 3, Rect.Left, Rect.Top);
            graphics.DrawLine(Pen, Rect.Left, Rect.Top, Rect.Right - 1, Rect.Top);
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Bottom - 4, Rect.Right - 3, Rect.Bottom - 4);
            graphics.DrawLine(Pen, Rect.Right - 3, Rect.Bottom - 4, Rect.Right - 3, Rect.Top + 3);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlDarkDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 4, Rect.Left + 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Top + 1, Rect.Right - 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Bottom - 3, Rect.Right - 2, Rect.Bottom - 3);
            graphics.DrawLine(Pen, Rect.Right - 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Top + 3);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Bottom - 3);
            graphics.DrawLine(Pen, Rect.Right - 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Top + 2, Rect.Right - 3, Rect.Top + 2);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Top + 2, Rect.Right - 18, Rect.Bottom - 4);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLightLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 2, Rect.Right, Rect.Bottom - 2);
            graphics.DrawLine(Pen, Rect.Right, Rect.Bottom - 2, Rect.Right, Rect.Top);
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Top + 3, Rect.Right - 4, Rect.Top + 3);
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Top + 3, Rect.Right - 17, Rect.Bottom - 5);

            Pen.Dispose();

            Brush Brush = new SolidBrush(SystemColors.Control);
            graphics.FillRectangle(Brush, new Rectangle(Rect.Right - 16, Rect.Top + 4, 13, 13));
            Brush.Dispose();

            Pen = new Pen(SystemColors.ControlText, 1.0f);
            Brush = new SolidBrush(SystemColors.ControlText);

            // The four lines outline the calendar page, 10 px wide and 11 px high, on the button
            // face.
            graphics.DrawLine(Pen, Rect.Right - 15, Rect.Top + 4, Rect.Right - 15, Rect.Top + 15);
            graphics.DrawLine(Pen, Rect.Right - 5, Rect.Top + 4, Rect.Right - 5, Rect.Top + 15);
            graphics.DrawLine(Pen, Rect.Right - 15, Rect.Top + 4, Rect.Right - 5, Rect.Top + 4);
            graphics.DrawLine(Pen, Rect.Right - 15, Rect.Top + 15, Rect.Right - 5, Rect.Top + 15);

            // i takes the values 0, 2 and 4, so rows of dots are drawn at Top+13, Top+11 and
            // Top+9. Each row has four single-pixel dots at Right-13, -11, -9 and -7, giving 12
            // dots in all.
            for (int i = 0; i < 6; i = i + 2)
            {
                graphics.FillRectangle(Brush, Rect.Right - 13, Rect.Top + 13 - i, 1, 1);
                graphics.FillRectangle(Brush, Rect.Right - 11, Rect.Top + 13 - i, 1, 1);
                graphics.FillRectangle(Brush, Rect.Right - 9, Rect.Top + 13 - i, 1, 1);
                graphics.FillRectangle(Brush, Rect.Right - 7, Rect.Top + 13 - i, 1, 1);
            }

            // The short doubled lines at Top+5 and Top+6 near each side mark the page's binding.
            graphics.DrawLine(Pen, Rect.Right - 14, Rect.Top + 6, Rect.Right - 12, Rect.Top + 6);
            graphics.DrawLine(Pen, Rect.Right - 6, Rect.Top + 6, Rect.Right - 8, Rect.Top + 6);
            graphics.DrawLine(Pen, Rect.Right - 14, Rect.Top + 5, Rect.Right - 12, Rect.Top + 5);
            graphics.DrawLine(Pen, Rect.Right - 6, Rect.Top + 5, Rect.Right - 8, Rect.Top + 5);

            Brush.Dispose();
            Pen.Dispose();

            Brush = new SolidBrush(SystemColors.Window);
            graphics.FillRectangle(Brush, Rect.Left + 2, Rect.Top + 2, Rect.Width - 20, Rect.Height - 5);
            graphics.FillRectangle(Brush, Rect.Right - 2, Rect.Top + 2, 1, Rect.Height - 5);
            Brush.Dispose();
        }
        /// <summary>
        /// Same frame and button as the date preview. The button face shows three 2 px marks at its
        /// bottom, spaced 3 px apart, and the value text comes from DrawText.
        /// </summary>
        protected void DrawObjectBox(Graphics graphics, Rectangle ContentRect, DataGridViewCellStyle cellStyle)
        {
            Rectangle Rect = ContentRect;
            Rect.Height = 21;
            Rect.X = Rect.X + 1;
            Rect.Y = Rect.Y + 1;
            Rect.Width = Rect.Width - 4;

            switch (GetVAlignment(cellStyle))
            {
                case StringAlignment.Center:
                    Rect.Y = ContentRect.Y + ContentRect.Height / 2 - Rect.Height / 2;
                    break;
                case StringAlignment.Far:
                    Rect.Y = ContentRect.Bottom - Rect.Height;
                    break;
                case StringAlignment.Near:
                    break;
            }

            Pen Pen = new Pen(SystemColors.ControlDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 3, Rect.Left, Rect.Top);
            graphics.DrawLine(Pen, Rect.Left, Rect.Top, Rect.Right - 1, Rect.Top);
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Bottom - 4, Rect.Right - 3, Rect.Bottom - 4);
            graphics.DrawLine(Pen, Rect.Right - 3, Rect.Bottom - 4, Rect.Right - 3, Rect.Top + 3);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlDarkDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 4, Rect.Left + 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Top + 1, Rect.Right - 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Bottom - 3, Rect.Right - 2, Rect.Bottom - 3);
            graphics.DrawLine(Pen, Rect.Right - 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Top + 3);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Bottom - 3);
            graphics.DrawLine(Pen, Rect.Right - 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Top + 2, Rect.Right - 3, Rect.Top + 2);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Top + 2, Rect.Right - 18, Rect.Bottom - 4);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLightLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 2, Rect.Right, Rect.Bottom - 2);
            graphics.DrawLine(Pen, Rect.Right, Rect.Bottom - 2, Rect.Right, Rect.Top);
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Top + 3, Rect.Right - 4, Rect.Top + 3);
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Top + 3, Rect.Right - 17, Rect.Bottom - 5);

            Pen.Dispose();

            Brush Brush = new SolidBrush(SystemColors.Control);
            graphics.FillRectangle(Brush, new Rectangle(Rect.Right - 16, Rect.Top + 4, 13, 13));
            Brush.Dispose();

            Pen = new Pen(SystemColors.ControlText, 1.0f);

            graphics.DrawLine(Pen, Rect.Right - 13, Rect.Top + 13, Rect.Right - 13, Rect.Top + 14);
            graphics.DrawLine(Pen, Rect.Right - 10, Rect.Top + 13, Rect.Right - 10, Rect.Top + 14);
            graphics.DrawLine(Pen, Rect.Right - 7, Rect.Top + 13, Rect.Right - 7, Rect.Top + 14);

            Pen.Dispose();

            Brush = new SolidBrush(SystemColors.Window);
            graphics.FillRectangle(Brush, Rect.Left + 2, Rect.Top + 2, Rect.Width - 20, Rect.Height - 5);
            graphics.FillRectangle(Brush, Rect.Right - 2, Rect.Top + 2, 1, Rect.Height - 5);
            Brush.Dispose();
        }
        /// <summary>
        /// Same frame and button, with a plus sign made of one vertical and one horizontal 5 px
        /// line, and a minus sign below it at Top+14.
        /// </summary>
        protected void DrawPlusMinusBox(Graphics graphics, Rectangle ContentRect, DataGridViewCellStyle cellStyle)
        {
            Rectangle Rect = ContentRect;
            Rect.Height = 21;
            Rect.X = Rect.X + 1;
            Rect.Y = Rect.Y + 1;
            Rect.Width = Rect.Width - 4;

            switch (GetVAlignment(cellStyle))
            {
                case StringAlignment.Center:
                    Rect.Y = ContentRect.Y + ContentRect.Height / 2 - Rect.Height / 2;
                    break;
                case StringAlignment.Far:
                    Rect.Y = ContentRect.Bottom - Rect.Height;
                    break;
                case StringAlignment.Near:
                    break;
            }

            Pen Pen = new Pen(SystemColors.ControlDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 3, Rect.Left, Rect.Top);
            graphics.DrawLine(Pen, Rect.Left, Rect.Top, Rect.Right - 1, Rect.Top);
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Bottom - 4, Rect.Right - 3, Rect.Bottom - 4);
            graphics.DrawLine(Pen, Rect.Right - 3, Rect.Bottom - 4, Rect.Right - 3, Rect.Top + 3);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlDarkDark, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 4, Rect.Left + 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Top + 1, Rect.Right - 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Bottom - 3, Rect.Right - 2, Rect.Bottom - 3);
            graphics.DrawLine(Pen, Rect.Right - 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Top + 3);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left + 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Bottom - 3);
            graphics.DrawLine(Pen, Rect.Right - 1, Rect.Bottom - 3, Rect.Right - 1, Rect.Top + 1);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Top + 2, Rect.Right - 3, Rect.Top + 2);
            graphics.DrawLine(Pen, Rect.Right - 18, Rect.Top + 2, Rect.Right - 18, Rect.Bottom - 4);

            Pen.Dispose();
            Pen = new Pen(SystemColors.ControlLightLight, 1.0f);

            graphics.DrawLine(Pen, Rect.Left, Rect.Bottom - 2, Rect.Right, Rect.Bottom - 2);
            graphics.DrawLine(Pen, Rect.Right, Rect.Bottom - 2, Rect.Right, Rect.Top);
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Top + 3, Rect.Right - 4, Rect.Top + 3);
            graphics.DrawLine(Pen, Rect.Right - 17, Rect.Top + 3, Rect.Right - 17, Rect.Bottom - 5);

            Pen.Dispose();

            Brush Brush = new SolidBrush(SystemColors.Control);
            graphics.FillRectangle(Brush, new Rectangle(Rect.Right - 16, Rect.Top + 4, 13, 13));
            Brush.Dispose();

            Pen = new Pen(SystemColors.ControlText, 1.0f);

            graphics.DrawLine(Pen, Rect.Right - 10, Rect.Top + 6, Rect.Right - 10, Rect.Top + 10);
            graphics.DrawLine(Pen, Rect.Right - 12, Rect.Top + 8, Rect.Right - 8, Rect.Top + 8);
            graphics.DrawLine(Pen, Rect.Right - 12, Rect.Top + 14, Rect.Right - 8, Rect.Top + 14);

            Pen.Dispose();

            Brush = new SolidBrush(SystemColors.Window);
            graphics.FillRectangle(Brush, Rect.Left + 2, Rect.Top + 2, Rect.Width - 20, Rect.Height - 5);
            graphics.FillRectangle(Brush, Rect.Right - 2, Rect.Top + 2, 1, Rect.Height - 5);
            Brush.Dispose();
        }
        /// <summary>
        /// Chooses the preview by control type. Inner and last span cells use the head's type, so
        /// each slice draws part of the same control. Label has no case, so labels get only the
        /// background and DrawText's text.
        /// </summary>
        protected void DrawControl(Graphics graphics, Rectangle ContentRect, DataGridViewCellStyle cellStyle)
        {
            EditorDataGrid.ControlTypeEnum ControlType = this.ControlType;
            if ((this.InnerSpanCell) || (this.LastSpanCell))
                ControlType = this.SpanCell.ControlType;

            switch (ControlType)
            {
                case EditorDataGrid.ControlTypeEnum.CheckBox:
                    DrawCheckBox(graphics, ContentRect, cellStyle);
                    break;
                case EditorDataGrid.ControlTypeEnum.ListBox:
                    DrawListBox(graphics, ContentRect, cellStyle);
                    break;
                case EditorDataGrid.ControlTypeEnum.TextBox:
                    DrawTextBox(graphics, ContentRect, cellStyle);
                    break;
                case EditorDataGrid.ControlTypeEnum.ComboBox:
                    DrawComboBox(graphics, ContentRect, cellStyle);
                    break;
                case EditorDataGrid.ControlTypeEnum.Date:
                    DrawDateBox(graphics, ContentRect, cellStyle);
                    break;
                case EditorDataGrid.ControlTypeEnum.Object:
                    DrawObjectBox(graphics, ContentRect, cellStyle);
                    break;
                case EditorDataGrid.ControlTypeEnum.PlusMinusBox:
                    DrawPlusMinusBox(graphics, ContentRect, cellStyle);
                    break;
            }
        }
        /// <summary>
        /// Fills with the selection colour when the cell is selected, otherwise with the style's
        /// back colour.
        /// </summary>
        protected void DrawBackground(Graphics graphics, Rectangle FillRect, DataGridViewCellStyle cellStyle)
        {
            Brush BackBrush;

            if ((this.State & DataGridViewElementStates.Selected) != 0)
                BackBrush = new SolidBrush(cellStyle.SelectionBackColor);
            else
                BackBrush = new SolidBrush(cellStyle.BackColor);

            graphics.FillRectangle(BackBrush, FillRect);
            BackBrush.Dispose();
        }

        /// <summary>
        /// Replaces the base painting. Inner and last cells take the head's inherited style, so the
        /// whole span shares its font and colours. The order matters. Borders are drawn first. The
        /// background fill then covers the cell except its right and bottom pixels, so it paints
        /// over the top and left lines. Control and text are drawn last, clipped to this cell's
        /// bounds.
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            DataGridViewCellStyle ActiveStyle = cellStyle;
            if ((this.InnerSpanCell) || (this.LastSpanCell))
                ActiveStyle = this.SpanCell.InheritedStyle;

            Rectangle BoundCellRect = cellBounds;
            // Example: bounds of 100x22 give a fill of 99x21, which leaves the right and bottom
            // border lines visible.
            Rectangle FillRect = new Rectangle(BoundCellRect.Left, BoundCellRect.Top, BoundCellRect.Width - 1, BoundCellRect.Height - 1);

            // In row 0 and column 0 a Single top or left edge stays on this cell, as
            // AdjustCellBorderStyle arranges. The fill is therefore inset by one more pixel to
            // keep that edge.
            if (this.RowIndex == 0)
            {
                FillRect.Y++;
                FillRect.Height--;
            }
            if (this.ColumnIndex == 0)
            {
                FillRect.X++;
                FillRect.Width--;
            }

            Rectangle ContentRect;
            Rectangle TextRect;
            // Cells of a span all use rectangles measured from the head across the whole span. The
            // clip below cuts each one down to this cell, so adjacent slices join without seams.
            if ((this.FirstSpanCell) || (this.InnerSpanCell) || (this.LastSpanCell))
            {
                ContentRect = SpanCell.GetContentRect(SpanCell);
                TextRect = SpanCell.GetTextRect(SpanCell);
            }
            else
            {
                ContentRect = GetContentRect(this);
                TextRect = GetTextRect(this);
            }

            PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            DrawBackground(graphics, FillRect, ActiveStyle);

            // The previous clip is saved, and it is restored with Replace afterwards, so the
            // grid's later painting is not limited to this cell.
            Region oldClip = graphics.Clip;
            graphics.SetClip(cellBounds);

            DrawControl(graphics, ContentRect, ActiveStyle);
            DrawText(graphics, TextRect, ActiveStyle, formattedValue);

            graphics.SetClip(oldClip, System.Drawing.Drawing2D.CombineMode.Replace);
        }
        /// <summary>
        /// Opens a modal properties dialog chosen by control type. The dialog gets this cell
        /// through its Cell member and has the first open form as its owner. The dialog is disposed
        /// and the cell repainted when it closes. A type with no matching dialog shows a message
        /// box instead and changes nothing.
        /// </summary>
        public void ShowProperties()
        {
            Form PropsForm = null;
            switch (ControlType)
            {
                case EditorDataGrid.ControlTypeEnum.TextBox:
                    PropsForm = new TextBoxProperties();
                    ((TextBoxProperties)PropsForm).Cell = this;
                    break;
                case EditorDataGrid.ControlTypeEnum.ComboBox:
                    PropsForm = new ControlProperties();
                    ((ControlProperties)PropsForm).Cell = this;
                    break;
                case EditorDataGrid.ControlTypeEnum.ListBox:
                    PropsForm = new ControlProperties();
                    ((ControlProperties)PropsForm).Cell = this;
                    break;
                case EditorDataGrid.ControlTypeEnum.CheckBox:
                    PropsForm = new CheckBoxProperties();
                    ((CheckBoxProperties)PropsForm).Cell = this;
                    break;
                case EditorDataGrid.ControlTypeEnum.Label:
                    PropsForm = new LabelProperties();
                    ((LabelProperties)PropsForm).Cell = this;
                    break;
                case EditorDataGrid.ControlTypeEnum.Date:
                    PropsForm = new DateProperties();
                    ((DateProperties)PropsForm).Cell = this;
                    break;
                case EditorDataGrid.ControlTypeEnum.Object:
                    PropsForm = new ObjectProperties();
                    ((ObjectProperties)PropsForm).Cell = this;
                    break;
                case EditorDataGrid.ControlTypeEnum.PlusMinusBox:
                    PropsForm = new PlusMinusBoxProperties();
                    ((PlusMinusBoxProperties)PropsForm).Cell = this;
                    break;
            }
            if (PropsForm == null)
            {
                MessageBox.Show("У этого элемента нет свойств");
                return;
            }
            PropsForm.Owner = Application.OpenForms[0];
            PropsForm.ShowDialog();
            PropsForm.Dispose();
            this.DataGridView.InvalidateCell(this);
        }
        /// <summary>
        /// Writes this cell's settings as attributes of the given element. Text is always written,
        /// even when empty. Other attributes appear only when they differ from the defaults that
        /// ImportFromXml falls back to, so a round trip gives back the same cell. Numbers use the
        /// en-US culture, so a font size of 8.25 is always written as "8.25".
        /// </summary>
        public void ExportToXml(XmlElement XmlCell, List<string> warnings)
        {
            CultureInfo Culture = CultureInfo.GetCultureInfo("en-US");

            DataGridViewCellStyle Style = this.InheritedStyle;
            XmlCell.SetAttribute("Text", this.Value == null ? "" : Value.ToString());

            if (Id != "")
                XmlCell.SetAttribute("Id", Id);

            // A warning is added only for a non-label standalone or head cell whose Id is blank or
            // only whitespace. The row and column are 1-based: RowIndex 0 and ColumnIndex 2 are
            // reported as row 1, column 3. Warnings may be null, and then none are collected.
            if (ControlType != EditorDataGrid.ControlTypeEnum.Label)
                if (!InnerSpanCell)
                    if (!LastSpanCell)
                        if (Id.Trim().Length == 0)
                            if (warnings != null)
                                warnings.Add("Не указан вопрос в строке " + (this.RowIndex + 1).ToString() + " в колонке " + (this.ColumnIndex + 1).ToString());

            if (ColSpan > 1)
                XmlCell.SetAttribute("ColSpan", ColSpan.ToString());

            // Each edge is exported by its enum name, such as "Single", and only when it is not
            // None.
            if (Border.Left != DataGridViewAdvancedCellBorderStyle.None)
                XmlCell.SetAttribute("BorderLeft", this.Border.Left.ToString());

            if (Border.Top != DataGridViewAdvancedCellBorderStyle.None)
                XmlCell.SetAttribute("BorderTop", this.Border.Top.ToString());

            if (Border.Right != DataGridViewAdvancedCellBorderStyle.None)
                XmlCell.SetAttribute("BorderRight", this.Border.Right.ToString());

            if (Border.Bottom != DataGridViewAdvancedCellBorderStyle.None)
                XmlCell.SetAttribute("BorderBottom", this.Border.Bottom.ToString());

            // Style values are compared with the grid's default cell style. Fonts are compared by
            // reference, because Font does not overload !=, so any font object other than the
            // default instance is exported.
            if (Style.Alignment != DataGridView.DefaultCellStyle.Alignment)
                XmlCell.SetAttribute("Align", Style.Alignment.ToString());

            if (Style.Font != this.DataGridView.DefaultCellStyle.Font)
            {
                // Only the three generic families can be stored. Any other family name is written
                // as GenericSerif.
                if (Style.Font.FontFamily.Name == FontFamily.GenericSerif.Name)
                    XmlCell.SetAttribute("FontFamily", "GenericSerif");
                else if (Style.Font.FontFamily.Name == FontFamily.GenericSansSerif.Name)
                    XmlCell.SetAttribute("FontFamily", "GenericSansSerif");
                else if (Style.Font.FontFamily.Name == FontFamily.GenericMonospace.Name)
                    XmlCell.SetAttribute("FontFamily", "GenericMonospace");
                else
                    XmlCell.SetAttribute("FontFamily", "GenericSerif");

                XmlCell.SetAttribute("FontSize", Style.Font.Size.ToString(Culture));
                XmlCell.SetAttribute("FontStyle", Style.Font.Style.ToString());
            }

            // Colours are stored as signed ARGB integers in decimal, for example -65536 for opaque
            // red.
            if (Style.ForeColor != DataGridView.DefaultCellStyle.ForeColor)
                XmlCell.SetAttribute("ForeColor", Style.ForeColor.ToArgb().ToString());

            if (Style.BackColor != DataGridView.DefaultCellStyle.BackColor)
                XmlCell.SetAttribute("BackColor", Style.BackColor.ToArgb().ToString());

            // The control type is omitted for labels and the label type is omitted for Text, since
            // those are the import defaults. Booleans are written as "True" only when set.
            if (ControlType != EditorDataGrid.ControlTypeEnum.Label)
                XmlCell.SetAttribute("ControlType", ControlType.ToString());

            if (LabelType != EditorDataGrid.LabelTypeEnum.Text)
                XmlCell.SetAttribute("LabelType", this.LabelType.ToString());

            if (this.MustBeFilled)
                XmlCell.SetAttribute("MustBeFilled", this.MustBeFilled.ToString());

            if (this.Numeric)
                XmlCell.SetAttribute("Numeric", this.Numeric.ToString());

            if (this.MultiLine)
                XmlCell.SetAttribute("MultiLine", this.MultiLine.ToString());

            // Type-specific settings: the query text belongs only to Object cells, and length and
            // precision belong only to PlusMinusBox cells.
            if (ControlType == EditorDataGrid.ControlTypeEnum.Object)
                XmlCell.SetAttribute("QueryText", this.QueryText);

            if (ControlType == EditorDataGrid.ControlTypeEnum.PlusMinusBox)
            {
                XmlCell.SetAttribute("Length", this.Length.ToString());
                XmlCell.SetAttribute("Precision", this.Precision.ToString());
            }
        }
        /// <summary>
        /// Restores a cell from an element written by ExportToXml. Each setting is either read or
        /// reset to its default, so a reused cell keeps no stale values. The column span is the one
        /// exception, since it is applied only when present. Malformed numbers, booleans or enum
        /// names throw from Parse. The Text attribute must exist.
        /// </summary>
        public void ImportFromXml(XmlNode XmlCell)
        {
            CultureInfo Culture = CultureInfo.GetCultureInfo("en-US");
            // The style is built on a copy of the grid's default, so any attribute that is missing
            // leaves the default value in place.
            DataGridViewCellStyle Style = DataGridView.DefaultCellStyle.Clone();

            if (XmlCell.Attributes["Id"] != null)
                this.Id = XmlCell.Attributes["Id"].Value;
            else
                this.Id = "";

            if (XmlCell.Attributes["BorderLeft"] != null)
                this.Border.Left = (DataGridViewAdvancedCellBorderStyle)
                    Enum.Parse(typeof(DataGridViewAdvancedCellBorderStyle), XmlCell.Attributes["BorderLeft"].Value);
            else
                this.Border.Left = DataGridViewAdvancedCellBorderStyle.None;

            if (XmlCell.Attributes["BorderTop"] != null)
                this.Border.Top = (DataGridViewAdvancedCellBorderStyle)
                    Enum.Parse(typeof(DataGridViewAdvancedCellBorderStyle), XmlCell.Attributes["BorderTop"].Value);
            else
                this.Border.Top = DataGridViewAdvancedCellBorderStyle.None;

            if (XmlCell.Attributes["BorderRight"] != null)
                this.Border.Right = (DataGridViewAdvancedCellBorderStyle)
                    Enum.Parse(typeof(DataGridViewAdvancedCellBorderStyle), XmlCell.Attributes["BorderRight"].Value);
            else
                this.Border.Right = DataGridViewAdvancedCellBorderStyle.None;

            if (XmlCell.Attributes["BorderBottom"] != null)
                this.Border.Bottom = (DataGridViewAdvancedCellBorderStyle)
                    Enum.Parse(typeof(DataGridViewAdvancedCellBorderStyle), XmlCell.Attributes["BorderBottom"].Value);
            else
                this.Border.Bottom = DataGridViewAdvancedCellBorderStyle.None;

            if (XmlCell.Attributes["Align"] != null)
                Style.Alignment = (DataGridViewContentAlignment)
                    Enum.Parse(typeof(DataGridViewContentAlignment), XmlCell.Attributes["Align"].Value);

            // The default font's parts are the starting point for the font attributes. An unknown
            // FontFamily name keeps the default family.
            FontFamily Family = Style.Font.FontFamily;
            float Size = Style.Font.Size;
            FontStyle FontStyle = Style.Font.Style;

            if (XmlCell.Attributes["FontFamily"] != null)
                switch (XmlCell.Attributes["FontFamily"].Value)
                {
                    case "GenericSerif":
                        Family = FontFamily.GenericSerif;
                        break;
                    case "GenericSansSerif":
                        Family = FontFamily.GenericSansSerif;
                        break;
                    case "GenericMonospace":
                        Family = FontFamily.GenericMonospace;
                        break;
                }

            // Parsed with the same en-US culture used on export, so "8.25" reads correctly under
            // any user locale.
            if (XmlCell.Attributes["FontSize"] != null)
                Size = float.Parse(XmlCell.Attributes["FontSize"].Value, Culture);

            if (XmlCell.Attributes["FontStyle"] != null)
                FontStyle = (FontStyle)
                    Enum.Parse(typeof(FontStyle), XmlCell.Attributes["FontStyle"].Value);

            // A new Font is created only when something differs. Otherwise the default Font
            // instance is kept, which ExportToXml's reference comparison treats as unchanged.
            if ((!Family.Equals(Style.Font.FontFamily)) || (Size != Style.Font.Size) || (FontStyle != Style.Font.Style))
                Style.Font = new Font(Family, Size, FontStyle);

            if (XmlCell.Attributes["ForeColor"] != null)
                Style.ForeColor = Color.FromArgb(int.Parse(XmlCell.Attributes["ForeColor"].Value));

            if (XmlCell.Attributes["BackColor"] != null)
                Style.BackColor = Color.FromArgb(int.Parse(XmlCell.Attributes["BackColor"].Value));

            // ControlType is set before Value, because the setter can reset Value. The Text
            // attribute is applied last and overwrites that reset.
            if (XmlCell.Attributes["ControlType"] != null)
                this.ControlType = (EditorDataGrid.ControlTypeEnum)
                    Enum.Parse(typeof(EditorDataGrid.ControlTypeEnum), XmlCell.Attributes["ControlType"].Value);
            else
                this.ControlType = EditorDataGrid.ControlTypeEnum.Label;

            if (XmlCell.Attributes["LabelType"] != null)
                this.LabelType = (EditorDataGrid.LabelTypeEnum)
                    Enum.Parse(typeof(EditorDataGrid.LabelTypeEnum), XmlCell.Attributes["LabelType"].Value);
            else
                this.LabelType = EditorDataGrid.LabelTypeEnum.Text;

            // Spanning is delegated to the owning EditorDataGrid, which must be that type for the
            // cast to succeed. A missing ColSpan attribute leaves the current span as it is.
            if (XmlCell.Attributes["ColSpan"] != null)
                ((EditorDataGrid)DataGridView).SpanCells(this, int.Parse(XmlCell.Attributes["ColSpan"].Value));

            if (XmlCell.Attributes["MultiLine"] != null)
                this.MultiLine = bool.Parse(XmlCell.Attributes["MultiLine"].Value);
            else
                this.MultiLine = false;

            if (XmlCell.Attributes["MustBeFilled"] != null)
                this.MustBeFilled = bool.Parse(XmlCell.Attributes["MustBeFilled"].Value);
            else
                this.MustBeFilled = false;

            if (XmlCell.Attributes["Numeric"] != null)
                this.Numeric = bool.Parse(XmlCell.Attributes["Numeric"].Value);
            else
                this.Numeric = false;

            if (XmlCell.Attributes["QueryText"] != null)
            {
                this.QueryText = XmlCell.Attributes["QueryText"].Value;
                // Normalises line breaks in two steps: CRLF becomes LF, then every LF becomes
                // CRLF. Both "a\nb" and "a\r\nb" end up as "a\r\nb".
                QueryText = QueryText.Replace("\r\n", "\n");
                QueryText = QueryText.Replace("\n", "\r\n"); // Эта фигня нужна (видимо проблемы с фрамворком и/или ос) потому, что без неё, переносы строки воспринимаются как \r\r\n
            }
            else
                this.QueryText = "";

            // Precision is read only together with Length. Without Length, both go back to the
            // defaults the fields start with.
            if (XmlCell.Attributes["Length"] != null)
            { 
                this.Length = Int32.Parse(XmlCell.Attributes["Length"].Value);
                this.Precision = Int32.Parse(XmlCell.Attributes["Precision"].Value);
            }
            else
            {
                this.Length = 6;
                this.Precision = 2;
            }

            // The text gets the same line-break normalisation as the query text, so the CRLF split
            // in DrawListBox finds every line.
            this.Value = XmlCell.Attributes["Text"].Value.Replace("\r\n", "\n").Replace("\n", "\r\n");

            // DataGridViewCellStyle.Equals compares property values, so the cell's style is
            // replaced only when the imported settings actually differ.
            if (!Style.Equals(this.Style))
                this.Style = Style;

        }
        /// <summary>
        /// Double-clicking any part of a span opens the head's properties, because the head holds
        /// the span's settings.
        /// </summary>
        protected override void OnDoubleClick(DataGridViewCellEventArgs e)
        {
            if ((this.InnerSpanCell) || (this.LastSpanCell))
                SpanCell.ShowProperties();
            else
                ShowProperties();
        }
    }
}
