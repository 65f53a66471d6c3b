using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FormEditor
{
    /// <summary>
    /// Properties of a check box: its caption and the question it answers.
    /// </summary>
    internal class CheckBoxProperties : CellProperties
    {
        private IContainer components = null;
        private Label labelValue;
        private TextBox textValue;
        private Label label1;
        private TextBox textId;
        private CheckBox checkMustBeFilled;
        private Button buttonOK;
        private Button buttonCancel;

        public CheckBoxProperties()
        {
            InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            textValue.Text = Cell.Value == null ? "" : Cell.Value.ToString();
            textId.Text = Cell.Id;
            checkMustBeFilled.Checked = Cell.MustBeFilled;
            textValue.SelectAll();
            base.OnShown(e);
        }

        private void OnOK(object sender, EventArgs e)
        {
            Cell.Value = textValue.Text;
            Cell.Id = textId.Text;
            Cell.MustBeFilled = checkMustBeFilled.Checked;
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

        private void InitializeComponent()
        {
            this.labelValue = new Label();
            this.textValue = new TextBox();
            this.label1 = new Label();
            this.textId = new TextBox();
            this.checkMustBeFilled = new CheckBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labelValue
            // 
            this.labelValue.AutoSize = true;
            this.labelValue.Location = new Point(9, 9);
            this.labelValue.Name = "labelValue";
            this.labelValue.Size = new Size(40, 13);
            this.labelValue.TabIndex = 6;
            this.labelValue.Text = "Текст:";
            // 
            // textValue
            // 
            this.textValue.Location = new Point(12, 25);
            this.textValue.Name = "textValue";
            this.textValue.Size = new Size(355, 20);
            this.textValue.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(9, 52);
            this.label1.Name = "label1";
            this.label1.Size = new Size(145, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Содержит ответ на вопрос:";
            // 
            // textId
            // 
            this.textId.Location = new Point(12, 68);
            this.textId.Name = "textId";
            this.textId.Size = new Size(355, 20);
            this.textId.TabIndex = 1;
            this.textId.Validating += new CancelEventHandler(this.OnIdValidating);
            // 
            // checkMustBeFilled
            // 
            this.checkMustBeFilled.AutoSize = true;
            this.checkMustBeFilled.Location = new Point(12, 103);
            this.checkMustBeFilled.Name = "checkMustBeFilled";
            this.checkMustBeFilled.Size = new Size(171, 17);
            this.checkMustBeFilled.TabIndex = 2;
            this.checkMustBeFilled.Text = "Обязателен для заполнения";
            this.checkMustBeFilled.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(217, 98);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(72, 27);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "ОК";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.OnOK);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(295, 98);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(72, 27);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // CheckBoxProperties
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(380, 137);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.checkMustBeFilled);
            this.Controls.Add(this.textId);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textValue);
            this.Controls.Add(this.labelValue);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CheckBoxProperties";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Свойства флажка";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
