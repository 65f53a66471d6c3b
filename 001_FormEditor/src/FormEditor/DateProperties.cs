using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FormEditor
{
    /// <summary>
    /// Properties of a date field: the question it answers.
    /// </summary>
    internal class DateProperties : CellProperties
    {
        private IContainer components = null;
        private Label label1;
        private TextBox textId;
        private CheckBox checkMustBeFilled;
        private Button buttonOK;
        private Button buttonCancel;

        public DateProperties()
        {
            InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            textId.Text = Cell.Id;
            checkMustBeFilled.Checked = Cell.MustBeFilled;
            base.OnShown(e);
        }

        private void OnOK(object sender, EventArgs e)
        {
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
            this.label1 = new Label();
            this.textId = new TextBox();
            this.checkMustBeFilled = new CheckBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(145, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Содержит ответ на вопрос:";
            // 
            // textId
            // 
            this.textId.Location = new Point(12, 25);
            this.textId.Name = "textId";
            this.textId.Size = new Size(355, 20);
            this.textId.TabIndex = 0;
            this.textId.Validating += new CancelEventHandler(this.OnIdValidating);
            // 
            // checkMustBeFilled
            // 
            this.checkMustBeFilled.AutoSize = true;
            this.checkMustBeFilled.Location = new Point(12, 60);
            this.checkMustBeFilled.Name = "checkMustBeFilled";
            this.checkMustBeFilled.Size = new Size(171, 17);
            this.checkMustBeFilled.TabIndex = 1;
            this.checkMustBeFilled.Text = "Обязателен для заполнения";
            this.checkMustBeFilled.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(217, 55);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(72, 27);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "ОК";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.OnOK);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(295, 55);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(72, 27);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // DateProperties
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(380, 94);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.checkMustBeFilled);
            this.Controls.Add(this.textId);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DateProperties";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Свойства даты";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
