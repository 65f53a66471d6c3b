/*
 * Shows and edits the settings of one FormCell in a small dialog: whether it must be filled, its
 * value, its id, and its numeric length split into integer and fractional digits. OnShown copies
 * the cell into the controls, and OnOK copies them back, asks the cell's EditorDataGrid to store
 * its current state, and closes. When the id box loses focus, OnIdValidating blocks an id already
 * held by another cell of the same grid. Cancel skips validation, so the dialog can still close
 * while a clashing id sits unsaved in the box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FormEditor
{
    internal class PlusMinusBoxProperties : Form
    {
        #region Components

        private System.ComponentModel.IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private CheckBox checkMustBeFilled;
        private TextBox textValue;
        private Label label1;
        private TextBox textId;
        private Label label2;
        private Label label3;
        private ComboBox comboIntegerPartLength;
        private ComboBox comboFractionalPartLength;

        #endregion

        /// <summary>
        /// Must be set before the dialog is shown, since OnShown and both handlers read it and its
        /// DataGridView without a null check.
        /// </summary>
        public FormCell Cell;

        public PlusMinusBoxProperties()
        {
            InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            checkMustBeFilled.Checked = Cell.MustBeFilled;
            textValue.Text = Cell.Value == null ? "" : Cell.Value.ToString();
            textId.Text = Cell.Id;
            // The integer part is whatever Length has beyond Precision, so Length 5 with Precision
            // 2 shows "3".
            comboIntegerPartLength.SelectedItem = (Cell.Length - Cell.Precision).ToString();
            comboFractionalPartLength.SelectedItem = (Cell.Precision).ToString();
            textValue.SelectAll();

            base.OnShown(e);
        }

        private void OnOK(object sender, EventArgs e)
        {
            Cell.MustBeFilled = checkMustBeFilled.Checked;
            Cell.Value = textValue.Text;
            Cell.Id = textId.Text;
            // The combos can be typed into; a part that is not a number keeps its old length.
            int integerPartLength, fractionalPartLength;
            if (!int.TryParse(comboIntegerPartLength.Text, out integerPartLength))
                integerPartLength = Cell.Length - Cell.Precision;
            if (!int.TryParse(comboFractionalPartLength.Text, out fractionalPartLength))
                fractionalPartLength = Cell.Precision;
            // Length counts both parts, so integer 3 and fractional 2 store Length 5 and Precision
            // 2.
            Cell.Length = integerPartLength + fractionalPartLength;
            Cell.Precision = fractionalPartLength;

            ((EditorDataGrid)(object)Cell.DataGridView).StoreCurrentState();
            Close();
        }

        private void OnIdValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var cell = ((EditorDataGrid)(object)Cell.DataGridView).FindCellById(textId.Text);
            // Finding the edited cell itself is not a clash, so keeping its own id passes.
            if (cell != null && !ReferenceEquals(cell, Cell))
            {
                MessageBox.Show(
                    "Элемент управления для такого вопроса уже есть", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                e.Cancel = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            buttonOK = new Button();
            buttonCancel = new Button();
            checkMustBeFilled = new CheckBox();
            textValue = new TextBox();
            label1 = new Label();
            textId = new TextBox();
            label2 = new Label();
            label3 = new Label();
            comboIntegerPartLength = new ComboBox();
            comboFractionalPartLength = new ComboBox();
            SuspendLayout();
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(217, 149);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(72, 27);
            buttonOK.TabIndex = 4;
            buttonOK.Text = "ОК";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += OnOK;
            // 
            // buttonCancel
            // 
            buttonCancel.CausesValidation = false;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(295, 149);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(72, 27);
            buttonCancel.TabIndex = 5;
            buttonCancel.Text = "Отмена";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // checkMustBeFilled
            // 
            checkMustBeFilled.AutoSize = true;
            checkMustBeFilled.Location = new Point(12, 155);
            checkMustBeFilled.Name = "checkMustBeFilled";
            checkMustBeFilled.Size = new Size(171, 17);
            checkMustBeFilled.TabIndex = 3;
            checkMustBeFilled.Text = "Обязателен для заполнения";
            checkMustBeFilled.UseVisualStyleBackColor = true;
            // 
            // textValue
            // 
            textValue.AcceptsReturn = true;
            textValue.Location = new Point(12, 12);
            textValue.Multiline = true;
            textValue.Name = "textValue";
            textValue.ScrollBars = ScrollBars.Both;
            textValue.Size = new Size(355, 63);
            textValue.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(9, 78);
            label1.Name = "label1";
            label1.Size = new Size(145, 13);
            label1.TabIndex = 4;
            label1.Text = "Содержит ответ на вопрос:";
            // 
            // textId
            // 
            textId.AcceptsReturn = true;
            textId.Location = new Point(12, 94);
            textId.Name = "textId";
            textId.Size = new Size(355, 20);
            textId.TabIndex = 1;
            textId.Validating += OnIdValidating;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(9, 123);
            label2.Name = "label2";
            label2.Size = new Size(107, 13);
            label2.TabIndex = 4;
            label2.Text = "Длина целой части:";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(189, 123);
            label3.Name = "label3";
            label3.Size = new Size(119, 13);
            label3.TabIndex = 4;
            label3.Text = "Длина дробной части:";
            // 
            // comboIntegerPartLength
            // 
            comboIntegerPartLength.FormattingEnabled = true;
            comboIntegerPartLength.Items.AddRange(new object[] { "1", "2", "3", "4", "5", "6" });
            comboIntegerPartLength.Location = new Point(122, 120);
            comboIntegerPartLength.Name = "comboIntegerPartLength";
            comboIntegerPartLength.Size = new Size(53, 21);
            comboIntegerPartLength.TabIndex = 6;
            // 
            // comboFractionalPartLength
            // 
            comboFractionalPartLength.FormattingEnabled = true;
            comboFractionalPartLength.Items.AddRange(new object[] { "0", "1", "2", "3" });
            comboFractionalPartLength.Location = new Point(314, 120);
            comboFractionalPartLength.Name = "comboFractionalPartLength";
            comboFractionalPartLength.Size = new Size(53, 21);
            comboFractionalPartLength.TabIndex = 6;
            // 
            // PlusMinusBoxProperties
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(382, 189);
            Controls.Add(comboFractionalPartLength);
            Controls.Add(comboIntegerPartLength);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(textId);
            Controls.Add(textValue);
            Controls.Add(checkMustBeFilled);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PlusMinusBoxProperties";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Свойства элемента";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
