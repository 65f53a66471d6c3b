/*
 * Dialog that edits one FormCell: whether it must be filled, the id of the question it answers,
 * its type and its query text. The caller sets Cell before showing the dialog, and OnShown loads
 * the cell into the controls. Selecting a type fires comboType_SelectedIndexChanged, which fills
 * the query box with fixed SQL for that type. OnOK writes the controls back to the cell, calls
 * StoreCurrentState on the owning EditorDataGrid and closes. The id box is checked against the
 * grid so that two cells cannot share an id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace FormEditor
{
    internal class ObjectProperties : Form
    {
        /// <summary>
        /// Must be set before the dialog is shown, and its DataGridView must be an EditorDataGrid,
        /// because OnShown, OnOK and OnIdValidating read it and cast its grid.
        /// </summary>
        public FormCell Cell;

        private IContainer components;
        private Button buttonOK;
        private CheckBox checkMustBeFilled;
        private Button buttonCancel;
        private Label label1;
        private TextBox textId;
        private TextBox textQueryText;
        private Label label2;
        private ComboBox comboType;
        private Label labelQueryText;

        public ObjectProperties()
        {
            InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            checkMustBeFilled.Checked = Cell.MustBeFilled;
            textId.Text = Cell.Id;
            textQueryText.Text = Cell.QueryText;
            // The type is matched by the string form of the cell's value; a null value is matched
            // as "".
            int index = comboType.Items.IndexOf((Cell.Value==null ? "" : Cell.Value.ToString()));
            // Setting SelectedIndex fires comboType_SelectedIndexChanged after the query box was
            // filled above. For every type except "Запрос", that handler replaces the cell's
            // stored query with a fixed one.
            if (index >= 0)
            {
                comboType.SelectedIndex = comboType.Items.IndexOf(Cell.Value);
            }
            else 
            {
                // When there is no match, item 3, "Товар", is preselected.
                comboType.SelectedIndex = 3;
            }
            base.OnShown(e);
        }

        /// <summary>
        /// The type is saved as the combo's visible text, which is the string OnShown matches
        /// against the items the next time the dialog opens.
        /// </summary>
        private void OnOK(object sender, EventArgs e)
        {
            Cell.MustBeFilled = checkMustBeFilled.Checked;
            Cell.Value = comboType.Text;
            Cell.Id = textId.Text;
            Cell.QueryText = textQueryText.Text;

            ((EditorDataGrid)Cell.DataGridView).StoreCurrentState();


            Close();
        }

        /// <summary>
        /// Runs as focus leaves the id box. If the grid finds a different cell with this id, an
        /// error is shown and focus stays in the box. Finding the edited cell itself passes, so an
        /// unchanged id can be saved again.
        /// </summary>
        private void OnIdValidating(object sender, CancelEventArgs e)
        {
            FormCell foundCell = ((EditorDataGrid)Cell.DataGridView).FindCellById(textId.Text);
            if (foundCell != null && foundCell != Cell)
            {
                MessageBox.Show("Элемент управления для такого вопроса уже есть"
                    , "Ошибка"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Error);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Each built-in type gets a fixed query that returns Id, Descr and Info columns, most with
        /// a numeric Type column as well. Document types build Descr with strftime from Date/1000
        /// read as Unix seconds, so Date is taken as milliseconds: 86400000 becomes 86400 seconds
        /// and formats as 02.01.1970.
        /// </summary>
        private void comboType_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedText = comboType.Text;


            string queryText=""; 

            if (selectedText == "Фирма")
            {
                textQueryText.Enabled = false;
                queryText =  "SELECT ID AS Id, DESCR AS Descr, '' AS Info, 0 AS Type FROM Firms ORDER BY Sort";
            }
            else if (selectedText == "Клиент")
            {
                textQueryText.Enabled = false;
                queryText =
                @"SELECT ID AS Id, DESCR AS Descr, Address AS Info, 1 AS Type FROM Clients ORDER BY Sort";
            }
            else if (selectedText == "Группа товаров")
            {
                textQueryText.Enabled = false;
                queryText =
                @"SELECT ID AS Id, DESCR AS Descr, '' AS Info, 3 AS Type FROM GoodGroups ORDER BY Sort";
            }
            else if (selectedText == "Товар")
            {
                textQueryText.Enabled = false;
                queryText =
                @"SELECT ID AS Id, DESCR AS Descr,'' AS Info, 4 AS Type FROM Goods ORDER BY Sort";
            }
            else if (selectedText == "Скидка")
            {
                textQueryText.Enabled = false;
                queryText = 
                @"SELECT ID AS Id, DESCR AS Descr, '' AS Info, 9 AS Type FROM Discounts ORDER BY DESCR";
            }
            else if (selectedText == "Тип цен")
            {
                textQueryText.Enabled = false;
                queryText =
                @"SELECT ID AS Id, DESCR AS Descr, '' AS Info, 10 AS Type FROM PriceTypes ORDER BY DESCR";
            }
            else if (selectedText == "Продажа")
            {
                textQueryText.Enabled = false;
                queryText =
                "SELECT Invoices.ID AS Id, 'Продажа №'||Invoices.ID||' от '||strftime('%d.%m.%Y',Invoices.Date/1000,'unixepoch') AS Descr, Clients.DESCR AS Info, 12 AS Type\r\n" +
                "FROM Invoices INNER JOIN Clients ON Invoices.Client=Clients.ID\r\n" +
                "ORDER BY Invoices.Date, Invoices.ID";
            }
            else if (selectedText == "Заказ")
            {
                textQueryText.Enabled = false;
                queryText =
                "SELECT Orders.ID AS Id, 'Заказ №'||Orders.ID||' от '||strftime('%d.%m.%Y',Orders.Date/1000,'unixepoch') AS Descr, Clients.DESCR AS Info, 14 AS Type\r\n" +
                "FROM Orders INNER JOIN Clients ON Orders.Client=Clients.ID\r\n" +
                "ORDER BY Orders.Date, Orders.ID";
            }
            else if (selectedText == "ПКО")
            {
                textQueryText.Enabled = false;
                queryText =
                "SELECT PKOs.ID AS Id, 'ПКО №'||PKOs.ID||' от '||strftime('%d.%m.%Y',PKOs.Date/1000,'unixepoch') AS Descr, Clients.DESCR AS Info, 18 AS Type\r\n" +
                "FROM PKOs INNER JOIN Clients ON PKOs.Client=Clients.ID\r\n" +
                "ORDER BY PKOs.Date, PKOs.ID";
            }
            else if (selectedText == "Анкета")
            {
                textQueryText.Enabled = false;
                queryText =
                "SELECT Ankets.ID AS Id, 'Анкета №'||Ankets.ID||' от '||strftime('%d.%m.%Y',Ankets.Date/1000,'unixepoch') AS Descr, Clients.DESCR AS Info, 19 AS Type\r\n" +
                "FROM Ankets INNER JOIN Clients ON Ankets.Client=Clients.ID\r\n" +
                "ORDER BY Ankets.Date, Ankets.ID";
            }
            else if (selectedText == "Новый клиент")
            {
                textQueryText.Enabled = false;
                queryText =
                "SELECT NewClients.ID AS Id, 'Новый клиент №'||NewClients.ID||' от '||strftime('%d.%m.%Y',NewClients.Date/1000,'unixepoch') AS Descr, NewClients.DESCR AS Info, 29 AS Type\r\n" +
                "FROM NewClients\r\n" +
                "ORDER BY NewClients.Date, NewClients.ID";
            }
            else  if (selectedText == "Сегмент клиента")
            {
                textQueryText.Enabled = false;
                queryText =
                @"SELECT ID AS Id, DESCR AS Descr, '' AS Info FROM ClientSegments ORDER BY Sort";
            }
            else if (selectedText == "Задание")
            {
                textQueryText.Enabled = false;
                queryText =
                "SELECT TaskReports.ID AS Id, 'Задание №'||TaskReports.ID||' от '||strftime('%d.%m.%Y',TaskReports.Date/1000,'unixepoch') AS Descr, Clients.DESCR AS Info, 35 AS Type\r\n" +
                "FROM TaskReports INNER JOIN Clients ON TaskReports.Client=Clients.ID\r\n" +
                "ORDER BY TaskReports.Date, TaskReports.ID";
            }
            else if (selectedText == "Наличие и цены")
            {
                // The left joins with COALESCE put the client's name in Info, or the storage's
                // name when the row has no client.
                textQueryText.Enabled = false;
                queryText =
                "SELECT Inventories.ID AS Id, 'Наличие и цены №'||Inventories.ID||' от '||strftime('%d.%m.%Y',Inventories.Date/1000,'unixepoch') AS Descr, COALESCE(Clients.DESCR,Storages.DESCR) AS Info, 37 AS Type\r\n" +
                "FROM Inventories\r\n" +
                "  LEFT OUTER JOIN Clients ON Inventories.Client=Clients.ID\r\n" +
                "  LEFT OUTER JOIN Storages ON Inventories.Storage=Storages.ID\r\n" +
                "ORDER BY Inventories.Date, Inventories.ID";
            }
            else if (selectedText == "Склад")
            {
                textQueryText.Enabled = false;
                queryText =
                @"SELECT ID AS Id, DESCR AS Descr, '' AS Info, 39 AS Type FROM Storages ORDER BY Sort";
            }
            else if (selectedText == "Запрос")
            {
                // Only this free-form type enables the box, and it returns early so the text
                // already in the box is kept.
                textQueryText.Enabled = true;
                return;
            }
            // Reached by every type except "Запрос"; a text that matched no branch would leave the
            // box empty.
            textQueryText.Text = queryText;
            textQueryText.Enabled = false;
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
        /// Cancel has CausesValidation off and DialogResult set to Cancel, so it closes the dialog
        /// without running the id check. TopMost keeps the dialog above other windows.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOK = new Button();
            this.checkMustBeFilled = new CheckBox();
            this.buttonCancel = new Button();
            this.label1 = new Label();
            this.textId = new TextBox();
            this.textQueryText = new TextBox();
            this.label2 = new Label();
            this.comboType = new ComboBox();
            this.labelQueryText = new Label();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(217, 162);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(72, 27);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "ОК";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.OnOK);
            // 
            // checkMustBeFilled
            // 
            this.checkMustBeFilled.AutoSize = true;
            this.checkMustBeFilled.Location = new Point(197, 8);
            this.checkMustBeFilled.Name = "checkMustBeFilled";
            this.checkMustBeFilled.Size = new Size(171, 17);
            this.checkMustBeFilled.TabIndex = 2;
            this.checkMustBeFilled.Text = "Обязателен для заполнения";
            this.checkMustBeFilled.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(295, 162);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(72, 27);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(9, 30);
            this.label1.Name = "label1";
            this.label1.Size = new Size(145, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Содержит ответ на вопрос:";
            // 
            // textId
            // 
            this.textId.AcceptsReturn = true;
            this.textId.Location = new Point(12, 46);
            this.textId.Name = "textId";
            this.textId.Size = new Size(355, 20);
            this.textId.TabIndex = 1;
            this.textId.Validating += new CancelEventHandler(this.OnIdValidating);
            // 
            // textQueryText
            // 
            this.textQueryText.AcceptsReturn = true;
            this.textQueryText.Location = new Point(12, 85);
            this.textQueryText.Multiline = true;
            this.textQueryText.Name = "textQueryText";
            this.textQueryText.ScrollBars = ScrollBars.Both;
            this.textQueryText.Size = new Size(355, 63);
            this.textQueryText.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(9, 9);
            this.label2.Name = "label2";
            this.label2.Size = new Size(29, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Тип:";
            // 
            // comboType
            // 
            this.comboType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboType.FormattingEnabled = true;
            this.comboType.Items.AddRange(new object[] {
            "Фирма",
            "Клиент",
            "Группа товаров",
            "Товар",
            "Скидка",
            "Тип цен",
            "Продажа",
            "Заказ",
            "ПКО",
            "Анкета",
            "Новый клиент",
            "Сегмент клиента",
            "Задание",
            "Наличие и цены",
            "Склад",
            "Запрос"});
            this.comboType.Location = new Point(44, 6);
            this.comboType.Name = "comboType";
            this.comboType.Size = new Size(147, 21);
            this.comboType.TabIndex = 9;
            this.comboType.SelectedIndexChanged += new EventHandler(this.comboType_SelectedIndexChanged);
            // 
            // labelQueryText
            // 
            this.labelQueryText.AutoSize = true;
            this.labelQueryText.Location = new Point(12, 69);
            this.labelQueryText.Name = "labelQueryText";
            this.labelQueryText.Size = new Size(85, 13);
            this.labelQueryText.TabIndex = 10;
            this.labelQueryText.Text = "Текст запроса:";
            // 
            // ObjectProperties
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(380, 201);
            this.Controls.Add(this.labelQueryText);
            this.Controls.Add(this.comboType);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textId);
            this.Controls.Add(this.textQueryText);
            this.Controls.Add(this.checkMustBeFilled);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ObjectProperties";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Свойства элемента";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
