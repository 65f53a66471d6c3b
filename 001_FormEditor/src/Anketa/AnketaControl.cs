/*
 * Reads an XML form description into a grid of cell styles, creates one WinForms control for each
 * visible cell, and paints cell backgrounds and borders itself. The document has an Anketa root
 * holding one Page, which holds Row elements that hold Cell elements. Init fills RowCount,
 * ColCount, RowHeight, ColWidth and CellStyles, and OnPaint reads them. Before the first Init the
 * counts are zero, so painting draws nothing. Within Init, CellStyle.ImportFromXml parses each
 * cell, and SpanCells marks the cells that a ColSpan covers so the layout pass skips them.
 * Expression labels are evaluated against sample values built from two fixed names and from the
 * lines of the form variables file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text;
using System.Globalization;

using MobiS;

namespace Anketa
{
    /// <summary>
    /// A scrolling panel whose children are the cell controls made by Init, drawn over a grid that
    /// OnPaint paints.
    /// </summary>
    class AnketaControl : Panel
    {
        /// <summary>
        /// Text shows the cell's Value as it is. Expression passes it through the
        /// ExpressionEvaluator in Init.
        /// </summary>
        public enum LabelTypeEnum
        {
            Text,
            Expression
        }

        /// <summary>
        /// Taken from a cell's ControlType attribute by enum name, and Label when the attribute is
        /// absent. In Init, PlusMinusBox, Object and Date all become ComboBox controls.
        /// </summary>
        public enum ControlTypeEnum
        {
            Label,
            TextBox,
            CheckBox,
            ComboBox,
            ListBox,
            Date,
            Object,
            PlusMinusBox
        }

        /// <summary>
        /// Holds the settings for one grid position. Field initializers supply the defaults for any
        /// attribute the cell omits.
        /// </summary>
        protected class CellStyle
        {
            /// <summary>
            /// The number of columns this cell covers, where 1 means no span. A value above 1 makes
            /// Init call SpanCells.
            /// </summary>
            public int ColSpan = 1;

            /// <summary>
            /// Set on the cell where a span starts. That cell keeps its control, which is widened
            /// to cover the span.
            /// </summary>
            public bool FirstSpanCell;

            /// <summary>
            /// Set on covered cells other than the last one. Init creates no control for them.
            /// </summary>
            public bool InnerSpanCell;

            /// <summary>
            /// Set on the last covered cell of a span. Like inner cells, it gets no control.
            /// </summary>
            public bool LastSpanCell;

            /// <summary>
            /// The raw Text attribute. For ComboBox and ListBox cells, each nonblank line of it
            /// becomes an item.
            /// </summary>
            public string Value = "";

            public LabelTypeEnum LabelType;

            public ControlTypeEnum ControlType;

            /// <summary>
            /// Each CellStyle starts with its own Font object. Init passes this object to the
            /// cell's control, and the next Init disposes it together with that control.
            /// </summary>
            public Font Font = new Font(FontFamily.GenericSansSerif, 8.25f, FontStyle.Regular);

            /// <summary>
            /// Used only by labels, through GridLabel.HAlignment.
            /// </summary>
            public StringAlignment HAlignment = StringAlignment.Center;

            /// <summary>
            /// Positions single-line controls through GetControlVPos and is passed to labels.
            /// </summary>
            public StringAlignment VAlignment = StringAlignment.Center;

            public Color BackColor = Color.White;

            public Color ForeColor = Color.Black;

            public string Id = "";

            public bool MultiLine;

            public bool MustBeFilled;

            /// <summary>
            /// Used only as a set of four edge flags that OnPaint reads. ImportFromXml only adds
            /// flags and never clears them.
            /// </summary>
            public AnchorStyles Border;

            /// <summary>
            /// Set on cells covered by a span.
            /// </summary>
            public bool ReadOnly;

            /// <summary>
            /// The Text attribute is required: when it is absent the lookup yields null and reading
            /// Value throws. Init catches that, just as it catches parse errors in FontSize,
            /// FontStyle, the colors, ColSpan and the bool attributes. The method returns true on
            /// every path that does not throw.
            /// </summary>
            public bool ImportFromXml(XmlNode XmlCell)
            {
                // Fixed to en-US so that a FontSize such as "9.75" parses with a dot whatever the
                // system locale is.
                CultureInfo m = CultureInfo.GetCultureInfo("en-US");

                Value = XmlCell.Attributes["Text"].Value;

                if (XmlCell.Attributes["Id"] != null)
                    Id = XmlCell.Attributes["Id"].Value;
                else
                    Id = "";

                // Only whether each Border attribute is present is tested, so BorderLeft="false"
                // still adds the left edge.
                if (XmlCell.Attributes["BorderLeft"] != null)
                    Border |= AnchorStyles.Left;

                if (XmlCell.Attributes["BorderTop"] != null)
                    Border |= AnchorStyles.Top;

                if (XmlCell.Attributes["BorderRight"] != null)
                    Border |= AnchorStyles.Right;
                    
                if (XmlCell.Attributes["BorderBottom"] != null)
                    Border |= AnchorStyles.Bottom;
                
                // The name's first part maps Top, Middle and Bottom to Near, Center and Far
                // vertically, and its second part maps Left, Center and Right horizontally. An
                // unknown name keeps the centered defaults.
                if (XmlCell.Attributes["Align"] != null)
                {
                    switch (XmlCell.Attributes["Align"].Value)
                    {
                        case "TopLeft":
                            VAlignment = StringAlignment.Near;
                            HAlignment = StringAlignment.Near;
                            break;
                        case "TopCenter":
                            VAlignment = StringAlignment.Near;
                            HAlignment = StringAlignment.Center;
                            break;
                        case "TopRight":
                            VAlignment = StringAlignment.Near;
                            HAlignment = StringAlignment.Far;
                            break;
                        case "MiddleLeft":
                            VAlignment = StringAlignment.Center;
                            HAlignment = StringAlignment.Near;
                            break;
                        case "MiddleCenter":
                            VAlignment = StringAlignment.Center;
                            HAlignment = StringAlignment.Center;
                            break;
                        case "MiddleRight":
                            VAlignment = StringAlignment.Center;
                            HAlignment = StringAlignment.Far;
                            break;
                        case "BottomLeft":
                            VAlignment = StringAlignment.Far;
                            HAlignment = StringAlignment.Near;
                            break;
                        case "BottomCenter":
                            VAlignment = StringAlignment.Far;
                            HAlignment = StringAlignment.Center;
                            break;
                        case "BottomRight":
                            VAlignment = StringAlignment.Far;
                            HAlignment = StringAlignment.Far;
                            break;
                    }
                }
                
                // Starts from the current font, so attributes that are absent keep 8.25 pt generic
                // sans serif regular.
                FontFamily FFamily = Font.FontFamily;
                float FSize = Font.Size;
                FontStyle FStyle = Font.Style;

                // Only the three generic family names are recognised; any other value keeps the
                // current family.
                if (XmlCell.Attributes["FontFamily"] != null)
                {
                    switch (XmlCell.Attributes["FontFamily"].Value)
                    {
                        case "GenericSerif":
                            FFamily = FontFamily.GenericSerif;
                            break;
                        case "GenericSansSerif":
                            FFamily = FontFamily.GenericSansSerif;
                            break;
                        case "GenericMonospace":
                            FFamily = FontFamily.GenericMonospace;
                            break; 
                    }
                }

                if (XmlCell.Attributes["FontSize"] != null)                
                    FSize = float.Parse(XmlCell.Attributes["FontSize"].Value, m);
                    
                // Parsed by enum name, so a value such as "Bold, Italic" combines both flags.
                if (XmlCell.Attributes["FontStyle"] != null)
                    FStyle = (FontStyle)(Enum.Parse(typeof(FontStyle), XmlCell.Attributes["FontStyle"].Value));

                // The font is rebuilt only when the family, size or style has changed. The old one
                // is disposed because this CellStyle is its sole holder at this point.
                if (!FFamily.Equals(Font.FontFamily) || FSize != Font.Size || !FStyle.Equals(Font.Style))
                {
                    Font.Dispose();
                    Font = new Font(FFamily, FSize, FStyle);
                }
                
                // A signed ARGB integer, so for example -16777216 (0xFF000000) gives opaque black.
                if (XmlCell.Attributes["ForeColor"] != null)                
                    ForeColor = Color.FromArgb(int.Parse(XmlCell.Attributes["ForeColor"].Value));
                
                if (XmlCell.Attributes["BackColor"] != null)
                    BackColor = Color.FromArgb(int.Parse(XmlCell.Attributes["BackColor"].Value));

                // When the attribute is absent, ControlType resets to Label and LabelType resets
                // to Text. By contrast, ColSpan, MultiLine and MustBeFilled keep their earlier
                // values when their attributes are absent.
                if (XmlCell.Attributes["ControlType"] != null)
                    ControlType = (ControlTypeEnum)Enum.Parse(typeof(ControlTypeEnum), XmlCell.Attributes["ControlType"].Value);
                else
                    ControlType = ControlTypeEnum.Label;

                if (XmlCell.Attributes["LabelType"] != null)
                    LabelType = (LabelTypeEnum)Enum.Parse(typeof(LabelTypeEnum), XmlCell.Attributes["LabelType"].Value);
                else
                    LabelType = LabelTypeEnum.Text;

                // Not range-checked here. SpanCells ignores values of 1 or less and stops at the
                // row end.
                if (XmlCell.Attributes["ColSpan"] != null)
                    ColSpan = int.Parse(XmlCell.Attributes["ColSpan"].Value);

                if (XmlCell.Attributes["MultiLine"] != null)
                    MultiLine = bool.Parse(XmlCell.Attributes["MultiLine"].Value);

                if (XmlCell.Attributes["MustBeFilled"] != null)
                    MustBeFilled = bool.Parse(XmlCell.Attributes["MustBeFilled"].Value);

                return true;
            }
        }

        /// <summary>
        /// Row heights in pixels, taken from each Row's Height attribute.
        /// </summary>
        private int[] RowHeight;

        /// <summary>
        /// Column widths in pixels, taken from the cells' Width attributes. A column whose cells
        /// never give a Width stays 0 wide.
        /// </summary>
        private int[] ColWidth;

        private int RowCount;

        private int ColCount;

        /// <summary>
        /// Indexed as [row, column]. Init allocates an object for every position before it parses
        /// any cell.
        /// </summary>
        private CellStyle[,] CellStyles;


        /// <summary>
        /// AutoScroll lets the panel scroll when the controls reach past its client area. OnPaint
        /// offsets its drawing by AutoScrollPosition.Y to match.
        /// </summary>
        public AnketaControl()
        {
            AutoScroll = true;
        }

        /// <summary>
        /// Returns the top y of a control with height ControlHeight inside a row that starts at
        /// CurY. For example, with CurY 40, a row of 30 and a control of 20, Center gives 45, Far
        /// gives 50 and Near gives 40. A control taller than its row gets a top above CurY under
        /// Center and Far.
        /// </summary>
        protected int GetControlVPos(int CurY, StringAlignment VAlignment, int RowHeight, int ControlHeight)
        {
            int ControlVPos = CurY;

            switch (VAlignment)
            {
                case StringAlignment.Center:
                    ControlVPos = CurY + (RowHeight - ControlHeight) / 2;
                    break;
                case StringAlignment.Far:
                    ControlVPos = CurY + RowHeight - ControlHeight;
                    break;
                case StringAlignment.Near:
                    break;
            }

            return ControlVPos;
        }

        /// <summary>
        /// Marks the cells to the right of a span start in the same row and copies the label type,
        /// border, font and colors onto them. OnPaint fills each column separately, so copying
        /// these makes the span look continuous. For example, ColSpan 3 at column 2 with ColCount 4
        /// only reaches column 3, which becomes the last span cell.
        /// </summary>
        protected void SpanCells(int FirstCellRow, int FirstCellCol, int ColSpan)
        {
            if (ColSpan <= 1)
                return;

            CellStyle FirstCellStyle = CellStyles[FirstCellRow, FirstCellCol];
            FirstCellStyle.FirstSpanCell = true;
            // Stays the first cell when the span is clamped to one cell; that cell keeps its
            // control and is not flagged as the span's end.
            CellStyle SpannedCell = CellStyles[FirstCellRow, FirstCellCol];

            for (int j = FirstCellCol + 1; j < FirstCellCol + ColSpan && j < ColCount; j++)
            {
                SpannedCell = CellStyles[FirstCellRow, j];
                SpannedCell.InnerSpanCell = true;
                SpannedCell.ReadOnly = true;
                SpannedCell.Value = "";

                SpannedCell.LabelType = FirstCellStyle.LabelType;
                SpannedCell.Border = FirstCellStyle.Border;
                
                // A copy, since ImportFromXml on the covered cell may dispose the cell's font.
                if (!FirstCellStyle.Font.Equals(SpannedCell.Font))
                    SpannedCell.Font = (Font)FirstCellStyle.Font.Clone();

                if (FirstCellStyle.ForeColor != SpannedCell.ForeColor)
                    SpannedCell.ForeColor = FirstCellStyle.ForeColor;

                if (FirstCellStyle.BackColor != SpannedCell.BackColor)
                    SpannedCell.BackColor = FirstCellStyle.BackColor;
            }

            // True when at least one cell was covered. The final covered cell then changes from
            // inner to last.
            if (SpannedCell != FirstCellStyle)
            {
                SpannedCell.InnerSpanCell = false;
                SpannedCell.LastSpanCell = true;
            }
        }                

        /// <summary>
        /// Parses the form, builds the sample variables and rebuilds all child controls. Malformed
        /// XML throws from the InnerXml assignment, which sits before the try, so it reaches the
        /// caller. Format errors inside the try show a message box and return false.
        /// </summary>
        public bool Init(string StrXml)
        {
            XmlDocument Doc = new XmlDocument();
            XmlNode Page, Row;

            // With no resolver, external DTDs and entities are not fetched while the document
            // loads.
            Doc.XmlResolver = null;
            Doc.InnerXml = StrXml;
            try
            {
                if (Doc.ChildNodes.Count < 1)
                {
                    throw (new Exception("Неверный формат файла"));
                }

                // An XML declaration node named "xml" is skipped. The node after it must be the
                // Anketa root.
                Page = Doc.FirstChild;

                if (Page.Name == "xml")
                {
                    if (Doc.ChildNodes.Count < 2)
                    {
                        throw (new Exception("Неверный формат файла"));
                    }

                    Page = Doc.ChildNodes[1];
                }

                if (Page.Name != "Anketa")
                {
                    throw (new Exception("Неверный формат файла"));
                }

                if (!Page.HasChildNodes)
                {
                    throw (new Exception("Неверный формат файла"));
                }

                // Only the first child of Anketa is read as the page.
                Page = Page.ChildNodes[0];

                if (Page.Name != "Page")
                {
                    throw (new Exception("Неверный формат файла"));
                }

                // Rows and cells are read by index. A count larger than the number of child nodes
                // yields a null node, and the Name access then throws, which the catch reports.
                // Extra child nodes are ignored.
                RowCount = int.Parse(Page.Attributes["RowCount"].Value);
                ColCount = int.Parse(Page.Attributes["ColCount"].Value);

                RowHeight = new int[RowCount];
                ColWidth = new int[ColCount];

                CellStyles = new CellStyle[RowCount, ColCount];

                // All styles exist before any cell is parsed because SpanCells writes into cells
                // to the right before the loop reaches them.
                for (int i = 0; i < RowCount; i++)
                {
                    for (int j = 0; j < ColCount; j++)
                    {
                        CellStyles[i, j] = new CellStyle();
                    }
                }
                                
                for (int i = 0; i < RowCount; i++)
                {
                    Row = Page.ChildNodes[i];
                    if (Row.Name != "Row")
                    {
                        throw (new Exception("Неверный формат файла"));
                    }

                    RowHeight[i] = int.Parse(Row.Attributes["Height"].Value);

                    for (int j = 0; j < ColCount; j++)
                    {
                        XmlNode Cell = Row.ChildNodes[j];

                        if (Cell.Name != "Cell")
                        {
                            throw (new Exception("Неверный формат файла"));
                        }

                        // When several rows give a Width for the same column, the last row read
                        // wins.
                        if (Cell.Attributes["Width"] != null)
                            ColWidth[j] = int.Parse(Cell.Attributes["Width"].Value);

                        // Cells covered by a span are imported after SpanCells marked them. Their
                        // own attributes therefore replace the copied text, colors and control
                        // type, and their borders are added to the copied border. The span flags
                        // stay, because ImportFromXml never sets them.
                        CellStyles[i, j].ImportFromXml(Cell);
                         
                        if (CellStyles[i, j].ColSpan > 1)
                        {
                            SpanCells(i, j, CellStyles[i, j].ColSpan);
                        }
                    }
                }
            }
            catch (System.Exception exep)
            {
                // Controls from an earlier Init are left in place, since clearing happens only
                // after parsing succeeds.
                MessageBox.Show(exep.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

            // Provides sample values so that expression labels show readable text in the editor
            // instead of empty variables.
            ExpressionEvaluator<string> Eval = new ExpressionEvaluator<string>();
            Eval.SetVariable("Client.Name", "Клиент");
            Eval.SetVariable("Client.Address", "Адрес");

            // Each nonblank line is treated as a variable name, and its sample value is derived
            // from that name.
            if (File.Exists(FormEditor.Program.FormVariablesFilePath))
            {
                string[] Lines = File.ReadAllLines(FormEditor.Program.FormVariablesFilePath, Encoding.Default);
                string s;

                foreach (string v in Lines)
                {
                    if (v.Length != 0)
                    {
                        s = "";

                        // Sample value is the name after the prefix with underscores as spaces,
                        // e.g. "Client.Credit_Limit" gives "Credit Limit". IndexOf matches
                        // anywhere in the line, but the cut assumes the prefix starts the line.
                        if (v.IndexOf("Client.") != -1)
                            s = v.Substring(7, v.Length - 7);

                        // A line that contains both prefixes gets the cut after "Good.", because
                        // this test runs second.
                        if (v.IndexOf("Good.") != -1)
                            s = v.Substring(5, v.Length - 5);

                        s = s.Replace("_", " ");

                        // An empty sample, from a line with no prefix or with nothing after it,
                        // falls back to the variable name itself.
                        if (s.Length > 0)
                            Eval.SetVariable(v, s);
                        else
                            Eval.SetVariable(v, v);
                    }
                }
            }

            // Controls.Clear disposes nothing: each old control goes here, with the cell font it
            // was given.
            while (this.Controls.Count > 0)
            {
                Control OldControl = this.Controls[0];
                Font OldFont = OldControl.Font;
                OldControl.Dispose();
                OldFont.Dispose();
            }
            this.Controls.Clear();

            // The top of the current row. It grows by each row's height, and all control positions
            // are computed from it and CurX.
            int CurY = 0;

            for (int i = 0; i < RowCount; i++)
            {
                int CurX = 0;

                for (int j = 0; j < ColCount; j++)
                {
                    CellStyle CellParams = CellStyles[i, j];

                    // Covered cells are skipped without advancing CurX, because the span start has
                    // already added their widths. For example, with widths 50, 60 and 70 and
                    // ColSpan 3 at column 0, one control 178 wide is placed at x 1, and CurX
                    // becomes 180.
                    if (!CellParams.InnerSpanCell && !CellParams.LastSpanCell)
                    {
                        int Width = ColWidth[j];

                        if (CellParams.ColSpan > 1)
                        {
                            for (int c = j + 1; c < j + CellParams.ColSpan && c < ColCount; c++)
                            {
                                Width += ColWidth[c];
                            }
                        }

                        if (CellParams.Value == null)
                        {
                            CurX += ColWidth[j];
                            continue;
                        }

                        string s = "";
                        if (CellParams.Value != null)
                        {
                            s = CellParams.Value.ToString();

                            // Any failure during evaluation is replaced by a fixed error marker
                            // text, so one bad expression does not stop the layout.
                            if (CellParams.LabelType == LabelTypeEnum.Expression)
                            {
                                try
                                {
                                    s = Eval.Evaluate(s);
                                }
                                catch (Exception)
                                {
                                    s = "!Ошибка!";
                                }
                            }
                        }

                        // Each case insets its control by one pixel on every side, with size
                        // Width-2 by RowHeight-2 at CurX+1, CurY+1, so the painted border edges
                        // stay visible around it.
                        Control c1 = null;

                        switch (CellParams.ControlType)
                        {
                            case ControlTypeEnum.Label:
                                c1 = new GridLabel();
                                c1.Font = CellParams.Font;
                                c1.Text = s;
                                c1.Size = new Size(Width - 2, RowHeight[i] - 2);
                                c1.Location = new Point(CurX + 1, CurY + 1);
                                ((GridLabel)c1).HAlignment = CellParams.HAlignment;
                                ((GridLabel)c1).VAlignment = CellParams.VAlignment;
                                c1.BackColor = CellParams.BackColor;
                                break;
                            // For a single-line box, c1.Height is read after Size is set, so the
                            // box's own height and not the row height decides the vertical offset.
                            // A multiline box sits at the top of the cell.
                            case ControlTypeEnum.TextBox:
                                c1 = new TextBox();
                                c1.Font = CellParams.Font;
                                ((TextBox)c1).Multiline = CellParams.MultiLine;
                                c1.Size = new Size(Width - 2, RowHeight[i] - 2);

                                int tb_Top = CurY;
                                if (!CellParams.MultiLine)
                                    tb_Top = GetControlVPos(CurY, CellParams.VAlignment, RowHeight[i], c1.Height);

                                c1.Location = new Point(CurX + 1, tb_Top + 1);

                                break;
                            // An editable combo with no items, placed vertically with the cell's
                            // alignment.
                            case ControlTypeEnum.PlusMinusBox:
                                c1 = new ComboBox();
                                c1.Font = CellParams.Font;
                                c1.Size = new Size(Width - 2, RowHeight[i] - 2);

                                int cb22_Top = CurY;
                                cb22_Top = GetControlVPos(CurY, CellParams.VAlignment, RowHeight[i], c1.Height);
                                c1.Location = new Point(CurX + 1, cb22_Top + 1);
                         
                                break;
                            // A fixed drop-down list. With MustBeFilled set, nothing is selected
                            // so the user has to choose; otherwise the first item is selected.
                            case ControlTypeEnum.ComboBox:
                                c1 = new ComboBox();
                                c1.Font = CellParams.Font;
                                c1.Size = new Size(Width - 2, RowHeight[i] - 2);
                                ((ComboBox)c1).DropDownStyle = ComboBoxStyle.DropDownList;

                                int cb_Top = GetControlVPos(CurY, CellParams.VAlignment, RowHeight[i], c1.Height);
                                c1.Location = new Point(CurX + 1, cb_Top + 1);

                                if (CellParams.Value != null)
                                {
                                    // Splitting a CRLF text on both characters leaves empty
                                    // pieces, which the trim-and-skip drops. For example,
                                    // "Yes\r\nNo" gives the items Yes and No.
                                    char[] FindSeps = { '\n', '\r' };
                                    string[] Strings = s.Split(FindSeps);

                                    foreach (string SubStr in Strings)
                                    {
                                        if (SubStr.Trim().Length != 0)
                                            ((ComboBox)c1).Items.Add(SubStr.Trim());
                                    }

                                    if (CellParams.MustBeFilled || ((ComboBox)c1).Items.Count == 0)
                                        ((ComboBox)c1).SelectedIndex = -1;
                                    else
                                        ((ComboBox)c1).SelectedIndex = 0;
                                }

                                break;

                                
                            // Object and Date cells are disabled editable combos that show
                            // placeholder text: a fixed sample name here, and today's date in the
                            // current culture's short date format for Date.
                            case ControlTypeEnum.Object:
                                c1 = new ComboBox();
                                c1.Enabled = false;
                                c1.Font = CellParams.Font;
                                c1.Size = new Size(Width - 2, RowHeight[i] - 2);
                                ((ComboBox)c1).DropDownStyle = ComboBoxStyle.DropDown;
                                c1.Text = "Вентилятор настольный";

                                int cbObj_Top = GetControlVPos(CurY, CellParams.VAlignment, RowHeight[i], c1.Height);
                                c1.Location = new Point(CurX + 1, cbObj_Top + 1);
                                break;

                            case ControlTypeEnum.Date:
                                c1 = new ComboBox();
                                c1.Enabled = false;
                                c1.Font = CellParams.Font;
                                c1.Size = new Size(Width - 2, RowHeight[i] - 2);
                                ((ComboBox)c1).DropDownStyle = ComboBoxStyle.DropDown;
                                c1.Text = DateTime.Now.ToString("d");

                                int cbDt_Top = GetControlVPos(CurY, CellParams.VAlignment, RowHeight[i], c1.Height);
                                c1.Location = new Point(CurX + 1, cbDt_Top + 1);
                                break;

                            // With MustBeFilled set, the box is three-state and starts
                            // Indeterminate, so an unanswered box looks different from an
                            // unchecked one.
                            case ControlTypeEnum.CheckBox:
                                c1 = new CheckBox();
                                c1.Font = CellParams.Font;
                                c1.Size = new Size(Width - 2, RowHeight[i] - 2);
                                c1.Location = new Point(CurX + 1, CurY + 1);
                                c1.Text = s;
                                c1.BackColor = CellParams.BackColor;

                                if (CellParams.MustBeFilled)
                                {
                                    ((CheckBox)c1).ThreeState = true;
                                    ((CheckBox)c1).CheckState = CheckState.Indeterminate;
                                }
                                else
                                {
                                    ((CheckBox)c1).ThreeState = false;
                                }
                                break;
                            // Items come from the nonblank, trimmed lines of the evaluated text,
                            // as for ComboBox.
                            case ControlTypeEnum.ListBox:
                                c1 = new MultiSelectListBox();
                                c1.Font = CellParams.Font;
                                c1.Size = new Size(Width - 2, RowHeight[i] - 2);
                                c1.Location = new Point(CurX + 1, CurY + 1);
                                c1.Text = s;

                                if (CellParams.Value != null)
                                {
                                    char[] FindSeps = { '\n', '\r' };
                                    string[] Strings = s.Split(FindSeps);

                                    foreach (string SubStr in Strings)
                                    {
                                        if (SubStr.Trim().Length != 0)
                                            ((MultiSelectListBox)c1).Items.Add(SubStr.Trim());
                                    }
                                }
                                break;
                        }

                        c1.ForeColor = CellParams.ForeColor;
                        this.Controls.Add(c1);

                        // Advances by the full span width, so the next visible cell starts after
                        // the covered columns.
                        CurX += Width;
                    }
                }

                CurY += RowHeight[i];
            }

            // Requests a repaint so that OnPaint draws the grid with the new styles.
            Invalidate();

            return true;
        }

        /// <summary>
        /// Fills each cell's background and draws its chosen edges row by row, and the child
        /// controls appear on top. Spanned cells are painted one column at a time, using the colors
        /// and borders that SpanCells copied onto them.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            
            // One 1-pixel black pen is shared by all edges and disposed after the loop.
            Pen DrawPen = new Pen(Color.Black, (float)1);
                                
            // AutoScrollPosition.Y is zero or negative, so the painted rows move up together with
            // the scrolled controls.
            int CurY = this.AutoScrollPosition.Y;

            for (int i = 0; i < RowCount; i++)
            {
                int CurX = 0;
                int Height = RowHeight[i];

                // Skips drawing a row that lies wholly above the top or below the bottom of the
                // panel, but still advances CurY. For example, with a panel height of 200, a row
                // starting at y 210 is skipped.
                if (CurY + Height < 0 || CurY > this.Height)
                    CurY += RowHeight[i];
                else
                {
                    for (int j = 0; j < ColCount; j++)
                    {
                        CellStyle CellStyle = CellStyles[i, j];

                        if (CellStyle != null)
                        {
                            int Width = ColWidth[j];

                            Rectangle Rect = new Rectangle(CurX, CurY, Width, Height);
                            
                            Brush CellBrush = new SolidBrush(CellStyle.BackColor);
                            g.FillRectangle(CellBrush, Rect);
                            CellBrush.Dispose();

                            // Rectangle.Right and Bottom are exclusive, so right and bottom edges
                            // use Right-1 and Bottom-1 to stay on the cell's own pixels. For
                            // example, a cell at x 0 that is 50 wide gets its right edge at x 49.
                            if ((CellStyle.Border & AnchorStyles.Left) != 0)
                                g.DrawLine(DrawPen, Rect.Left, Rect.Top, Rect.Left, Rect.Bottom - 1);

                            if ((CellStyle.Border & AnchorStyles.Right) != 0)
                                g.DrawLine(DrawPen, Rect.Right - 1, Rect.Top, Rect.Right - 1, Rect.Bottom - 1);

                            if ((CellStyle.Border & AnchorStyles.Top) != 0)
                                g.DrawLine(DrawPen, Rect.Left, Rect.Top, Rect.Right - 1, Rect.Top);

                            if ((CellStyle.Border & AnchorStyles.Bottom) != 0)
                                g.DrawLine(DrawPen, Rect.Left, Rect.Bottom - 1, Rect.Right - 1, Rect.Bottom - 1);

                            // When a cell that is not in the last row or column has both right and
                            // bottom borders, a one-pixel diagonal is drawn from its inner corner
                            // toward the next cell diagonally down and to the right.
                            if (i < RowCount - 1 && j < ColCount - 1)
                            {
                                if (((CellStyle.Border & AnchorStyles.Right) != 0) && ((CellStyle.Border & AnchorStyles.Bottom) != 0))
                                    g.DrawLine(DrawPen, Rect.Right - 1, Rect.Bottom - 1, Rect.Right, Rect.Bottom);
                            }

                            CurX += Width;
                        }
                    }

                    CurY += Height;
                }
            }

            DrawPen.Dispose();
        }
    }
}
