/*
 * Dialog that edits one text-box cell of the layout. OnShown copies the cell's value, expression
 * flag, question id and fill-in flags into the controls, and OnOK writes them back before calling
 * StoreAndClose from CellProperties. Cancel and Esc close it through DialogResult.Cancel without
 * touching the cell.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FormEditor
{
    /// <summary>
    /// Properties of a text box: its initial text, plain or an expression, the question it answers
    /// and how it is filled in.
    /// </summary>
    internal class TextBoxProperties : CellProperties
    {
        private IContainer components = null;
        private Label labelValue;
        private TextBox textValue;
        private CheckBox checkExpression;
        private ButtonVariableList buttonVariables;
        private Label label1;
        private TextBox textId;
        private CheckBox checkMustBeFilled;
        private CheckBox checkMultiLine;
        private CheckBox checkNumeric;
        private Button buttonOK;
        private Button buttonCancel;

        public TextBoxProperties()
        {
            InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            // A null Value shows as an empty box instead of failing on ToString.
            textValue.Text = Cell.Value == null ? "" : Cell.Value.ToString();
            checkExpression.Checked = Cell.LabelType == EditorDataGrid.LabelTypeEnum.Expression;
            textId.Text = Cell.Id;
            checkMustBeFilled.Checked = Cell.MustBeFilled;
            checkMultiLine.Checked = Cell.MultiLine;
            checkNumeric.Checked = Cell.Numeric;
            // Selecting the loaded text lets typing replace the whole initial value at once.
            textValue.SelectAll();
            base.OnShown(e);
        }

        private void OnOK(object sender, EventArgs e)
        {
            Cell.Value = JoinLines(textValue);
            // Only these two label types are written here, so any other type the cell had becomes
            // Text when the box is unchecked.
            Cell.LabelType = checkExpression.Checked ? EditorDataGrid.LabelTypeEnum.Expression : EditorDataGrid.LabelTypeEnum.Text;
            Cell.Id = textId.Text;
            Cell.MustBeFilled = checkMustBeFilled.Checked;
            Cell.MultiLine = checkMultiLine.Checked;
            Cell.Numeric = checkNumeric.Checked;
            StoreAndClose();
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
        /// Cancel has CausesValidation off, so clicking it does not run the Validating check on
        /// textId and the dialog can close while the id is rejected.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelValue = new Label();
            this.textValue = new TextBox();
            this.checkExpression = new CheckBox();
            this.buttonVariables = new ButtonVariableList();
            this.label1 = new Label();
            this.textId = new TextBox();
            this.checkMustBeFilled = new CheckBox();
            this.checkMultiLine = new CheckBox();
            this.checkNumeric = new CheckBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labelValue
            // 
            this.labelValue.AutoSize = true;
            this.labelValue.Location = new Point(9, 9);
            this.labelValue.Name = "labelValue";
            this.labelValue.Size = new Size(113, 13);
            this.labelValue.TabIndex = 9;
            this.labelValue.Text = "Начальное значение:";
            // 
            // textValue
            // 
            this.textValue.AcceptsReturn = true;
            this.textValue.Location = new Point(12, 25);
            this.textValue.Multiline = true;
            this.textValue.Name = "textValue";
            this.textValue.ScrollBars = ScrollBars.Both;
            this.textValue.Size = new Size(355, 63);
            this.textValue.TabIndex = 0;
            // 
            // checkExpression
            // 
            this.checkExpression.AutoSize = true;
            this.checkExpression.Location = new Point(12, 97);
            this.checkExpression.Name = "checkExpression";
            this.checkExpression.Size = new Size(82, 17);
            this.checkExpression.TabIndex = 1;
            this.checkExpression.Text = "Выражение";
            this.checkExpression.UseVisualStyleBackColor = true;
            // 
            // buttonVariables
            // 
            this.buttonVariables.EditControl = this.textValue;
            this.buttonVariables.Location = new Point(267, 93);
            this.buttonVariables.Name = "buttonVariables";
            this.buttonVariables.Size = new Size(100, 23);
            this.buttonVariables.TabIndex = 2;
            this.buttonVariables.Text = "Переменные";
            this.buttonVariables.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(9, 122);
            this.label1.Name = "label1";
            this.label1.Size = new Size(145, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Содержит ответ на вопрос:";
            // 
            // textId
            // 
            this.textId.Location = new Point(12, 138);
            this.textId.Name = "textId";
            this.textId.Size = new Size(355, 20);
            this.textId.TabIndex = 3;
            this.textId.Validating += new CancelEventHandler(this.OnIdValidating);
            // 
            // checkMustBeFilled
            // 
            this.checkMustBeFilled.AutoSize = true;
            this.checkMustBeFilled.Location = new Point(12, 167);
            this.checkMustBeFilled.Name = "checkMustBeFilled";
            this.checkMustBeFilled.Size = new Size(171, 17);
            this.checkMustBeFilled.TabIndex = 4;
            this.checkMustBeFilled.Text = "Обязателен для заполнения";
            this.checkMustBeFilled.UseVisualStyleBackColor = true;
            // 
            // checkMultiLine
            // 
            this.checkMultiLine.AutoSize = true;
            this.checkMultiLine.Location = new Point(12, 190);
            this.checkMultiLine.Name = "checkMultiLine";
            this.checkMultiLine.Size = new Size(104, 17);
            this.checkMultiLine.TabIndex = 5;
            this.checkMultiLine.Text = "Многострочное";
            this.checkMultiLine.UseVisualStyleBackColor = true;
            // 
            // checkNumeric
            // 
            this.checkNumeric.AutoSize = true;
            this.checkNumeric.Location = new Point(197, 190);
            this.checkNumeric.Name = "checkNumeric";
            this.checkNumeric.Size = new Size(72, 17);
            this.checkNumeric.TabIndex = 6;
            this.checkNumeric.Text = "Числовое";
            this.checkNumeric.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(217, 218);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(72, 27);
            this.buttonOK.TabIndex = 7;
            this.buttonOK.Text = "ОК";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.OnOK);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(295, 218);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(72, 27);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // TextBoxProperties
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(380, 257);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.checkNumeric);
            this.Controls.Add(this.checkMultiLine);
            this.Controls.Add(this.checkMustBeFilled);
            this.Controls.Add(this.textId);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonVariables);
            this.Controls.Add(this.checkExpression);
            this.Controls.Add(this.textValue);
            this.Controls.Add(this.labelValue);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TextBoxProperties";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Свойства поля ввода";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
