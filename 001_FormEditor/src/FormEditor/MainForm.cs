/*
 * Main editor window: an EditorDataGrid of FormCell cells plus menus that edit it. Most editing
 * handlers turn the selected cells into elements with SelectedElements, change those elements'
 * first cells, then call ChangeDone to repaint and record the grid state with StoreCurrentState.
 * Several menu items share one handler and carry their argument in Tag (control type, border side,
 * alignment), which the handler casts back. Open, save and preview go through the grid's own
 * layout methods and the layout XML. Map import and route search are opened from the map menu and
 * never touch the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Map;
using Router;

namespace FormEditor
{
    /// <summary>
    /// Main window: the layout grid and the menus for the layout file, the cells' elements and
    /// format, the preview, the map import and the route search.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// Disposed in Dispose when not null; InitializeComponent never assigns it, so here it
        /// stays null.
        /// </summary>
        private IContainer components = null;
        private MenuStrip menuStrip;
        private EditorDataGrid grid;
        private ToolStripMenuItem menuFile;
        private ToolStripMenuItem menuNew;
        private ToolStripMenuItem menuOpen;
        private ToolStripMenuItem menuSave;
        private ToolStripSeparator menuFileSeparator;
        private ToolStripMenuItem menuExit;
        private ToolStripMenuItem menuEdit;
        private ToolStripMenuItem menuUndo;
        private ToolStripMenuItem menuParameters;
        private ToolStripSeparator menuEditSeparator;
        private ToolStripMenuItem menuMerge;
        private ToolStripMenuItem menuSplit;
        private ToolStripMenuItem menuElement;
        private ToolStripMenuItem menuLabel;
        private ToolStripMenuItem menuTextBox;
        private ToolStripMenuItem menuCheckBox;
        private ToolStripMenuItem menuComboBox;
        private ToolStripMenuItem menuListBox;
        private ToolStripMenuItem menuDate;
        private ToolStripMenuItem menuObject;
        private ToolStripMenuItem menuPlusMinusBox;
        private ToolStripMenuItem menuFormat;
        private ToolStripMenuItem menuBorderLeft;
        private ToolStripMenuItem menuBorderTop;
        private ToolStripMenuItem menuBorderRight;
        private ToolStripMenuItem menuBorderBottom;
        private ToolStripMenuItem menuBorderNone;
        private ToolStripSeparator menuFormatSeparator1;
        private ToolStripMenuItem menuAlignTopLeft;
        private ToolStripMenuItem menuAlignTopCenter;
        private ToolStripMenuItem menuAlignTopRight;
        private ToolStripMenuItem menuAlignMiddleLeft;
        private ToolStripMenuItem menuAlignMiddleCenter;
        private ToolStripMenuItem menuAlignMiddleRight;
        private ToolStripMenuItem menuAlignBottomLeft;
        private ToolStripMenuItem menuAlignBottomCenter;
        private ToolStripMenuItem menuAlignBottomRight;
        private ToolStripSeparator menuFormatSeparator2;
        private ToolStripMenuItem menuFont;
        private ToolStripMenuItem menuForeColor;
        private ToolStripMenuItem menuBackColor;
        private ToolStripMenuItem menuView;
        private ToolStripMenuItem menuPreview;
        private ToolStripMenuItem menuMap;
        private ToolStripMenuItem menuImport;
        private ToolStripMenuItem menuRoute;

        /// <summary>
        /// Shared by the open and save dialogs; each pair is a description and a pattern, and the
        /// XML pair comes first so it is the default.
        /// </summary>
        private const string LayoutFilter = "Макеты анкет (*.xml)|*.xml|Все файлы (*.*)|*.*";

        public MainForm()
        {
            InitializeComponent();
            // Argument order is columns, then rows, as in OnNew, so the first layout has 5 columns
            // and 10 rows.
            grid.NewLayout(5, 10);
        }

        /// <summary>
        /// The elements that the selected cells belong to: a cell inside a span stands for the
        /// span's first cell, which holds the element's settings.
        /// </summary>
        private List<FormCell> SelectedElements()
        {
            List<FormCell> Elements = new List<FormCell>();
            foreach (FormCell Cell in grid.SelectedCells)
            {
                FormCell Element = (Cell.InnerSpanCell || Cell.LastSpanCell) ? Cell.SpanCell : Cell;
                // A span with several selected cells maps to the same first cell each time; this
                // check keeps it once. Selecting columns 2–4 of a span starting at column 2 yields
                // one entry.
                if (!Elements.Contains(Element))
                    Elements.Add(Element);
            }
            return Elements;
        }

        /// <summary>
        /// Called last by each handler that edits elements; a handler that returns early, for
        /// example on a cancelled dialog, records no state. New, open and resize do not call it.
        /// </summary>
        private void ChangeDone()
        {
            grid.Invalidate();
            grid.StoreCurrentState();
        }

        /// <summary>
        /// Asks for the layout size, starting from the current one; null when cancelled.
        /// </summary>
        private MaketParametersForm AskLayoutSize()
        {
            MaketParametersForm Parameters = new MaketParametersForm();
            // Prefilled with the current size, so the dialog opens showing it.
            Parameters.ColumnCount = grid.ColumnCount;
            Parameters.RowCount = grid.RowCount;
            return Parameters.ShowDialog(this) == DialogResult.OK ? Parameters : null;
        }

        private void OnNew(object sender, EventArgs e)
        {
            MaketParametersForm Parameters = AskLayoutSize();
            if (Parameters != null)
                grid.NewLayout(Parameters.ColumnCount, Parameters.RowCount);
        }

        private void OnOpen(object sender, EventArgs e)
        {
            OpenFileDialog Dialog = new OpenFileDialog();
            Dialog.Filter = LayoutFilter;
            if (Dialog.ShowDialog(this) != DialogResult.OK)
                return;
            // A failed load is reported in a message box instead of propagating out of the menu
            // handler.
            try
            {
                grid.LoadLayout(Dialog.FileName);
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void OnSave(object sender, EventArgs e)
        {
            SaveFileDialog Dialog = new SaveFileDialog();
            Dialog.Filter = LayoutFilter;
            if (Dialog.ShowDialog(this) != DialogResult.OK)
                return;
            // SaveLayout returns its warnings; they are shown one per line, and an empty list
            // shows nothing.
            List<string> Warnings = grid.SaveLayout(Dialog.FileName);
            if (Warnings.Count > 0)
                MessageBox.Show(string.Join("\r\n", Warnings.ToArray()), "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void OnExit(object sender, EventArgs e)
        {
            Close();
        }

        private void OnUndo(object sender, EventArgs e)
        {
            grid.Undo();
        }

        private void OnParameters(object sender, EventArgs e)
        {
            MaketParametersForm Parameters = AskLayoutSize();
            if (Parameters != null)
                grid.ResizeLayout(Parameters.ColumnCount, Parameters.RowCount);
        }

        /// <summary>
        /// Joins the selected cells of one row, from the leftmost to the rightmost, into one element.
        /// </summary>
        private void OnMerge(object sender, EventArgs e)
        {
            // With fewer than two cells there is nothing to join.
            if (grid.SelectedCells.Count < 2)
                return;
            int Row = grid.SelectedCells[0].RowIndex;
            // Starting First at ColumnCount and Last at -1 lets the first cell replace both
            // through Min and Max. Selected columns 4, 2, 3 give First 2, Last 4, a span of 3;
            // columns 1 and 3 give a span of 3 that also takes in column 2.
            int First = grid.ColumnCount;
            int Last = -1;
            foreach (DataGridViewCell Cell in grid.SelectedCells)
            {
                if (Cell.RowIndex != Row)
                {
                    MessageBox.Show("Объединять можно только ячейки одной строки", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                First = Math.Min(First, Cell.ColumnIndex);
                Last = Math.Max(Last, Cell.ColumnIndex);
            }
            grid.SpanCells((FormCell)grid.Rows[Row].Cells[First], Last - First + 1);
            // The other cells of the element are read-only, so typing goes to its first cell.
            grid.CurrentCell = grid.Rows[Row].Cells[First];
            ChangeDone();
        }

        private void OnSplit(object sender, EventArgs e)
        {
            foreach (FormCell Element in SelectedElements())
                grid.SpanCells(Element, 1);
            ChangeDone();
        }

        private void OnElementType(object sender, EventArgs e)
        {
            foreach (FormCell Element in SelectedElements())
                Element.ControlType = (EditorDataGrid.ControlTypeEnum)((ToolStripItem)sender).Tag;
            ChangeDone();
        }

        /// <summary>
        /// Draws one side of the frame around each selected element, or clears all sides. A left or
        /// top line is kept by the neighbouring cell after painting, so clearing clears it there too.
        /// </summary>
        private void OnBorder(object sender, EventArgs e)
        {
            // The Tag is an AnchorStyles value; None clears, any other side draws that side.
            AnchorStyles Side = (AnchorStyles)((ToolStripItem)sender).Tag;
            foreach (FormCell Element in SelectedElements())
            {
                DataGridViewRow Row = Element.OwningRow;
                // Walks every column of the element; the ColumnCount bound stops the loop at the
                // grid's last column.
                for (int i = Element.ColumnIndex; i < Element.ColumnIndex + Element.ColSpan && i < grid.ColumnCount; i++)
                {
                    FormCell Cell = (FormCell)Row.Cells[i];
                    if (Side == AnchorStyles.None)
                    {
                        Cell.Border.Left = Cell.Border.Top = Cell.Border.Right = Cell.Border.Bottom = DataGridViewAdvancedCellBorderStyle.None;
                        // Only the element's first column clears the right line of the cell to its
                        // left, while every column clears the bottom line of the cell above.
                        if (i == Element.ColumnIndex && i > 0)
                            ((FormCell)Row.Cells[i - 1]).Border.Right = DataGridViewAdvancedCellBorderStyle.None;
                        if (Row.Index > 0)
                            ((FormCell)grid.Rows[Row.Index - 1].Cells[i]).Border.Bottom = DataGridViewAdvancedCellBorderStyle.None;
                    }
                    // Left is drawn only on the first column and Right only on the last, while Top
                    // and Bottom go on every column. For an element at column 2 with ColSpan 3,
                    // Right lands on column 4.
                    if (Side == AnchorStyles.Left && i == Element.ColumnIndex)
                        Cell.Border.Left = DataGridViewAdvancedCellBorderStyle.Single;
                    if (Side == AnchorStyles.Top)
                        Cell.Border.Top = DataGridViewAdvancedCellBorderStyle.Single;
                    if (Side == AnchorStyles.Right && i == Element.ColumnIndex + Element.ColSpan - 1)
                        Cell.Border.Right = DataGridViewAdvancedCellBorderStyle.Single;
                    if (Side == AnchorStyles.Bottom)
                        Cell.Border.Bottom = DataGridViewAdvancedCellBorderStyle.Single;
                }
            }
            ChangeDone();
        }

        private void OnAlign(object sender, EventArgs e)
        {
            foreach (FormCell Element in SelectedElements())
                Element.Style.Alignment = (DataGridViewContentAlignment)((ToolStripItem)sender).Tag;
            ChangeDone();
        }

        private void OnFont(object sender, EventArgs e)
        {
            List<FormCell> Elements = SelectedElements();
            if (Elements.Count == 0)
                return;
            FontDialog Dialog = new FontDialog();
            // The dialog starts from the first element's effective font (InheritedStyle), and the
            // choice is written to each element's own Style.
            Dialog.Font = Elements[0].InheritedStyle.Font;
            if (Dialog.ShowDialog(this) != DialogResult.OK)
                return;
            foreach (FormCell Element in Elements)
                Element.Style.Font = Dialog.Font;
            ChangeDone();
        }

        /// <summary>
        /// Text colour or background colour, by the menu item, for the selected elements.
        /// </summary>
        private void OnColor(object sender, EventArgs e)
        {
            List<FormCell> Elements = SelectedElements();
            if (Elements.Count == 0)
                return;
            // One handler serves both colour items; they are told apart by comparing the sender,
            // not by Tag.
            bool Fore = sender == menuForeColor;
            ColorDialog Dialog = new ColorDialog();
            Dialog.Color = Fore ? Elements[0].InheritedStyle.ForeColor : Elements[0].InheritedStyle.BackColor;
            if (Dialog.ShowDialog(this) != DialogResult.OK)
                return;
            foreach (FormCell Element in Elements)
            {
                if (Fore)
                    Element.Style.ForeColor = Dialog.Color;
                else
                    Element.Style.BackColor = Dialog.Color;
            }
            ChangeDone();
        }

        private void OnPreview(object sender, EventArgs e)
        {
            // Commits a cell edit in progress, so the text being typed is part of the XML passed
            // to the preview.
            grid.EndEdit();
            PreviewForm Preview = new PreviewForm();
            // The preview is shown only when Init accepts the layout XML, and it is disposed
            // either way.
            if (Preview.Init(grid.GetLayoutXml(null)))
                Preview.ShowDialog(this);
            Preview.Dispose();
        }

        private void OnImport(object sender, EventArgs e)
        {
            // Runs the map import on its own; the layout grid is not involved.
            new ImportMap().Import();
        }

        private void OnRoute(object sender, EventArgs e)
        {
            // The route window is modal and disposed once it closes.
            RouteForm Route = new RouteForm();
            Route.ShowDialog(this);
            Route.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menus and the grid. The Tag values set here are what OnElementType, OnBorder
        /// and OnAlign cast, so a new item in one of those groups needs a Tag of that group's enum
        /// type or the cast fails. Items without a Tag are told apart by their handler or by the
        /// sender. The grid fills the space left below the menu strip.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip = new MenuStrip();
            this.menuFile = new ToolStripMenuItem();
            this.menuNew = new ToolStripMenuItem();
            this.menuOpen = new ToolStripMenuItem();
            this.menuSave = new ToolStripMenuItem();
            this.menuFileSeparator = new ToolStripSeparator();
            this.menuExit = new ToolStripMenuItem();
            this.menuEdit = new ToolStripMenuItem();
            this.menuUndo = new ToolStripMenuItem();
            this.menuParameters = new ToolStripMenuItem();
            this.menuEditSeparator = new ToolStripSeparator();
            this.menuMerge = new ToolStripMenuItem();
            this.menuSplit = new ToolStripMenuItem();
            this.menuElement = new ToolStripMenuItem();
            this.menuLabel = new ToolStripMenuItem();
            this.menuTextBox = new ToolStripMenuItem();
            this.menuCheckBox = new ToolStripMenuItem();
            this.menuComboBox = new ToolStripMenuItem();
            this.menuListBox = new ToolStripMenuItem();
            this.menuDate = new ToolStripMenuItem();
            this.menuObject = new ToolStripMenuItem();
            this.menuPlusMinusBox = new ToolStripMenuItem();
            this.menuFormat = new ToolStripMenuItem();
            this.menuBorderLeft = new ToolStripMenuItem();
            this.menuBorderTop = new ToolStripMenuItem();
            this.menuBorderRight = new ToolStripMenuItem();
            this.menuBorderBottom = new ToolStripMenuItem();
            this.menuBorderNone = new ToolStripMenuItem();
            this.menuFormatSeparator1 = new ToolStripSeparator();
            this.menuAlignTopLeft = new ToolStripMenuItem();
            this.menuAlignTopCenter = new ToolStripMenuItem();
            this.menuAlignTopRight = new ToolStripMenuItem();
            this.menuAlignMiddleLeft = new ToolStripMenuItem();
            this.menuAlignMiddleCenter = new ToolStripMenuItem();
            this.menuAlignMiddleRight = new ToolStripMenuItem();
            this.menuAlignBottomLeft = new ToolStripMenuItem();
            this.menuAlignBottomCenter = new ToolStripMenuItem();
            this.menuAlignBottomRight = new ToolStripMenuItem();
            this.menuFormatSeparator2 = new ToolStripSeparator();
            this.menuFont = new ToolStripMenuItem();
            this.menuForeColor = new ToolStripMenuItem();
            this.menuBackColor = new ToolStripMenuItem();
            this.menuView = new ToolStripMenuItem();
            this.menuPreview = new ToolStripMenuItem();
            this.menuMap = new ToolStripMenuItem();
            this.menuImport = new ToolStripMenuItem();
            this.menuRoute = new ToolStripMenuItem();
            this.grid = new EditorDataGrid();
            this.menuStrip.SuspendLayout();
            ((ISupportInitialize)(this.grid)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new ToolStripItem[] {
            this.menuFile,
            this.menuEdit,
            this.menuElement,
            this.menuFormat,
            this.menuView,
            this.menuMap});
            this.menuStrip.Location = new Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new Size(784, 24);
            this.menuStrip.TabIndex = 0;
            // 
            // menuFile
            // 
            this.menuFile.DropDownItems.AddRange(new ToolStripItem[] {
            this.menuNew,
            this.menuOpen,
            this.menuSave,
            this.menuFileSeparator,
            this.menuExit});
            this.menuFile.Name = "menuFile";
            this.menuFile.Text = "Файл";
            // 
            // menuNew
            // 
            this.menuNew.Name = "menuNew";
            this.menuNew.ShortcutKeys = Keys.Control | Keys.N;
            this.menuNew.Text = "Новый...";
            this.menuNew.Click += new EventHandler(this.OnNew);
            // 
            // menuOpen
            // 
            this.menuOpen.Name = "menuOpen";
            this.menuOpen.ShortcutKeys = Keys.Control | Keys.O;
            this.menuOpen.Text = "Открыть...";
            this.menuOpen.Click += new EventHandler(this.OnOpen);
            // 
            // menuSave
            // 
            this.menuSave.Name = "menuSave";
            this.menuSave.ShortcutKeys = Keys.Control | Keys.S;
            this.menuSave.Text = "Сохранить...";
            this.menuSave.Click += new EventHandler(this.OnSave);
            // 
            // menuFileSeparator
            // 
            this.menuFileSeparator.Name = "menuFileSeparator";
            // 
            // menuExit
            // 
            this.menuExit.Name = "menuExit";
            this.menuExit.Text = "Выход";
            this.menuExit.Click += new EventHandler(this.OnExit);
            // 
            // menuEdit
            // 
            this.menuEdit.DropDownItems.AddRange(new ToolStripItem[] {
            this.menuUndo,
            this.menuParameters,
            this.menuEditSeparator,
            this.menuMerge,
            this.menuSplit});
            this.menuEdit.Name = "menuEdit";
            this.menuEdit.Text = "Правка";
            // 
            // menuUndo
            // 
            this.menuUndo.Name = "menuUndo";
            this.menuUndo.ShortcutKeys = Keys.Control | Keys.Z;
            this.menuUndo.Text = "Отменить";
            this.menuUndo.Click += new EventHandler(this.OnUndo);
            // 
            // menuParameters
            // 
            this.menuParameters.Name = "menuParameters";
            this.menuParameters.Text = "Параметры макета...";
            this.menuParameters.Click += new EventHandler(this.OnParameters);
            // 
            // menuEditSeparator
            // 
            this.menuEditSeparator.Name = "menuEditSeparator";
            // 
            // menuMerge
            // 
            this.menuMerge.Name = "menuMerge";
            this.menuMerge.Text = "Объединить ячейки";
            this.menuMerge.Click += new EventHandler(this.OnMerge);
            // 
            // menuSplit
            // 
            this.menuSplit.Name = "menuSplit";
            this.menuSplit.Text = "Разделить ячейки";
            this.menuSplit.Click += new EventHandler(this.OnSplit);
            // 
            // menuElement
            // 
            this.menuElement.DropDownItems.AddRange(new ToolStripItem[] {
            this.menuLabel,
            this.menuTextBox,
            this.menuCheckBox,
            this.menuComboBox,
            this.menuListBox,
            this.menuDate,
            this.menuObject,
            this.menuPlusMinusBox});
            this.menuElement.Name = "menuElement";
            this.menuElement.Text = "Элемент";
            // 
            // menuLabel
            // 
            this.menuLabel.Name = "menuLabel";
            this.menuLabel.Tag = EditorDataGrid.ControlTypeEnum.Label;
            this.menuLabel.Text = "Надпись";
            this.menuLabel.Click += new EventHandler(this.OnElementType);
            // 
            // menuTextBox
            // 
            this.menuTextBox.Name = "menuTextBox";
            this.menuTextBox.Tag = EditorDataGrid.ControlTypeEnum.TextBox;
            this.menuTextBox.Text = "Поле ввода";
            this.menuTextBox.Click += new EventHandler(this.OnElementType);
            // 
            // menuCheckBox
            // 
            this.menuCheckBox.Name = "menuCheckBox";
            this.menuCheckBox.Tag = EditorDataGrid.ControlTypeEnum.CheckBox;
            this.menuCheckBox.Text = "Флажок";
            this.menuCheckBox.Click += new EventHandler(this.OnElementType);
            // 
            // menuComboBox
            // 
            this.menuComboBox.Name = "menuComboBox";
            this.menuComboBox.Tag = EditorDataGrid.ControlTypeEnum.ComboBox;
            this.menuComboBox.Text = "Выпадающий список";
            this.menuComboBox.Click += new EventHandler(this.OnElementType);
            // 
            // menuListBox
            // 
            this.menuListBox.Name = "menuListBox";
            this.menuListBox.Tag = EditorDataGrid.ControlTypeEnum.ListBox;
            this.menuListBox.Text = "Список";
            this.menuListBox.Click += new EventHandler(this.OnElementType);
            // 
            // menuDate
            // 
            this.menuDate.Name = "menuDate";
            this.menuDate.Tag = EditorDataGrid.ControlTypeEnum.Date;
            this.menuDate.Text = "Дата";
            this.menuDate.Click += new EventHandler(this.OnElementType);
            // 
            // menuObject
            // 
            this.menuObject.Name = "menuObject";
            this.menuObject.Tag = EditorDataGrid.ControlTypeEnum.Object;
            this.menuObject.Text = "Объект";
            this.menuObject.Click += new EventHandler(this.OnElementType);
            // 
            // menuPlusMinusBox
            // 
            this.menuPlusMinusBox.Name = "menuPlusMinusBox";
            this.menuPlusMinusBox.Tag = EditorDataGrid.ControlTypeEnum.PlusMinusBox;
            this.menuPlusMinusBox.Text = "Число";
            this.menuPlusMinusBox.Click += new EventHandler(this.OnElementType);
            // 
            // menuFormat
            // 
            this.menuFormat.DropDownItems.AddRange(new ToolStripItem[] {
            this.menuBorderLeft,
            this.menuBorderTop,
            this.menuBorderRight,
            this.menuBorderBottom,
            this.menuBorderNone,
            this.menuFormatSeparator1,
            this.menuAlignTopLeft,
            this.menuAlignTopCenter,
            this.menuAlignTopRight,
            this.menuAlignMiddleLeft,
            this.menuAlignMiddleCenter,
            this.menuAlignMiddleRight,
            this.menuAlignBottomLeft,
            this.menuAlignBottomCenter,
            this.menuAlignBottomRight,
            this.menuFormatSeparator2,
            this.menuFont,
            this.menuForeColor,
            this.menuBackColor});
            this.menuFormat.Name = "menuFormat";
            this.menuFormat.Text = "Формат";
            // 
            // menuBorderLeft
            // 
            this.menuBorderLeft.Name = "menuBorderLeft";
            this.menuBorderLeft.Tag = AnchorStyles.Left;
            this.menuBorderLeft.Text = "Рамка слева";
            this.menuBorderLeft.Click += new EventHandler(this.OnBorder);
            // 
            // menuBorderTop
            // 
            this.menuBorderTop.Name = "menuBorderTop";
            this.menuBorderTop.Tag = AnchorStyles.Top;
            this.menuBorderTop.Text = "Рамка сверху";
            this.menuBorderTop.Click += new EventHandler(this.OnBorder);
            // 
            // menuBorderRight
            // 
            this.menuBorderRight.Name = "menuBorderRight";
            this.menuBorderRight.Tag = AnchorStyles.Right;
            this.menuBorderRight.Text = "Рамка справа";
            this.menuBorderRight.Click += new EventHandler(this.OnBorder);
            // 
            // menuBorderBottom
            // 
            this.menuBorderBottom.Name = "menuBorderBottom";
            this.menuBorderBottom.Tag = AnchorStyles.Bottom;
            this.menuBorderBottom.Text = "Рамка снизу";
            this.menuBorderBottom.Click += new EventHandler(this.OnBorder);
            // 
            // menuBorderNone
            // 
            this.menuBorderNone.Name = "menuBorderNone";
            this.menuBorderNone.Tag = AnchorStyles.None;
            this.menuBorderNone.Text = "Без рамки";
            this.menuBorderNone.Click += new EventHandler(this.OnBorder);
            // 
            // menuFormatSeparator1
            // 
            this.menuFormatSeparator1.Name = "menuFormatSeparator1";
            // 
            // menuAlignTopLeft
            // 
            this.menuAlignTopLeft.Name = "menuAlignTopLeft";
            this.menuAlignTopLeft.Tag = DataGridViewContentAlignment.TopLeft;
            this.menuAlignTopLeft.Text = "Сверху слева";
            this.menuAlignTopLeft.Click += new EventHandler(this.OnAlign);
            // 
            // menuAlignTopCenter
            // 
            this.menuAlignTopCenter.Name = "menuAlignTopCenter";
            this.menuAlignTopCenter.Tag = DataGridViewContentAlignment.TopCenter;
            this.menuAlignTopCenter.Text = "Сверху по центру";
            this.menuAlignTopCenter.Click += new EventHandler(this.OnAlign);
            // 
            // menuAlignTopRight
            // 
            this.menuAlignTopRight.Name = "menuAlignTopRight";
            this.menuAlignTopRight.Tag = DataGridViewContentAlignment.TopRight;
            this.menuAlignTopRight.Text = "Сверху справа";
            this.menuAlignTopRight.Click += new EventHandler(this.OnAlign);
            // 
            // menuAlignMiddleLeft
            // 
            this.menuAlignMiddleLeft.Name = "menuAlignMiddleLeft";
            this.menuAlignMiddleLeft.Tag = DataGridViewContentAlignment.MiddleLeft;
            this.menuAlignMiddleLeft.Text = "Посередине слева";
            this.menuAlignMiddleLeft.Click += new EventHandler(this.OnAlign);
            // 
            // menuAlignMiddleCenter
            // 
            this.menuAlignMiddleCenter.Name = "menuAlignMiddleCenter";
            this.menuAlignMiddleCenter.Tag = DataGridViewContentAlignment.MiddleCenter;
            this.menuAlignMiddleCenter.Text = "Посередине по центру";
            this.menuAlignMiddleCenter.Click += new EventHandler(this.OnAlign);
            // 
            // menuAlignMiddleRight
            // 
            this.menuAlignMiddleRight.Name = "menuAlignMiddleRight";
            this.menuAlignMiddleRight.Tag = DataGridViewContentAlignment.MiddleRight;
            this.menuAlignMiddleRight.Text = "Посередине справа";
            this.menuAlignMiddleRight.Click += new EventHandler(this.OnAlign);
            // 
            // menuAlignBottomLeft
            // 
            this.menuAlignBottomLeft.Name = "menuAlignBottomLeft";
            this.menuAlignBottomLeft.Tag = DataGridViewContentAlignment.BottomLeft;
            this.menuAlignBottomLeft.Text = "Снизу слева";
            this.menuAlignBottomLeft.Click += new EventHandler(this.OnAlign);
            // 
            // menuAlignBottomCenter
            // 
            this.menuAlignBottomCenter.Name = "menuAlignBottomCenter";
            this.menuAlignBottomCenter.Tag = DataGridViewContentAlignment.BottomCenter;
            this.menuAlignBottomCenter.Text = "Снизу по центру";
            this.menuAlignBottomCenter.Click += new EventHandler(this.OnAlign);
            // 
            // menuAlignBottomRight
            // 
            this.menuAlignBottomRight.Name = "menuAlignBottomRight";
            this.menuAlignBottomRight.Tag = DataGridViewContentAlignment.BottomRight;
            this.menuAlignBottomRight.Text = "Снизу справа";
            this.menuAlignBottomRight.Click += new EventHandler(this.OnAlign);
            // 
            // menuFormatSeparator2
            // 
            this.menuFormatSeparator2.Name = "menuFormatSeparator2";
            // 
            // menuFont
            // 
            this.menuFont.Name = "menuFont";
            this.menuFont.Text = "Шрифт...";
            this.menuFont.Click += new EventHandler(this.OnFont);
            // 
            // menuForeColor
            // 
            this.menuForeColor.Name = "menuForeColor";
            this.menuForeColor.Text = "Цвет текста...";
            this.menuForeColor.Click += new EventHandler(this.OnColor);
            // 
            // menuBackColor
            // 
            this.menuBackColor.Name = "menuBackColor";
            this.menuBackColor.Text = "Цвет фона...";
            this.menuBackColor.Click += new EventHandler(this.OnColor);
            // 
            // menuView
            // 
            this.menuView.DropDownItems.AddRange(new ToolStripItem[] {
            this.menuPreview});
            this.menuView.Name = "menuView";
            this.menuView.Text = "Вид";
            // 
            // menuPreview
            // 
            this.menuPreview.Name = "menuPreview";
            this.menuPreview.ShortcutKeys = Keys.F5;
            this.menuPreview.Text = "Просмотр";
            this.menuPreview.Click += new EventHandler(this.OnPreview);
            // 
            // menuMap
            // 
            this.menuMap.DropDownItems.AddRange(new ToolStripItem[] {
            this.menuImport,
            this.menuRoute});
            this.menuMap.Name = "menuMap";
            this.menuMap.Text = "Карта";
            // 
            // menuImport
            // 
            this.menuImport.Name = "menuImport";
            this.menuImport.Text = "Импорт OSM...";
            this.menuImport.Click += new EventHandler(this.OnImport);
            // 
            // menuRoute
            // 
            this.menuRoute.Name = "menuRoute";
            this.menuRoute.Text = "Маршрут...";
            this.menuRoute.Click += new EventHandler(this.OnRoute);
            // 
            // grid
            // 
            this.grid.Dock = DockStyle.Fill;
            this.grid.Location = new Point(0, 24);
            this.grid.Name = "grid";
            this.grid.Size = new Size(784, 538);
            this.grid.TabIndex = 1;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 562);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Редактор анкет";
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            ((ISupportInitialize)(this.grid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
