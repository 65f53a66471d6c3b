using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FormEditor
{
    /// <summary>
    /// Properties of a label: its text, and whether the text is an expression that the form
    /// evaluates.
    /// </summary>
    internal class LabelProperties : CellProperties
    {
        private IContainer components = null;
        private TextBox textValue;
        private CheckBox checkExpression;
        private ButtonVariableList buttonVariables;
        private Button buttonOK;
        private Button buttonCancel;

        public LabelProperties()
        {
            InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            textValue.Text = Cell.Value == null ? "" : Cell.Value.ToString();
            checkExpression.Checked = Cell.LabelType == EditorDataGrid.LabelTypeEnum.Expression;
            textValue.SelectAll();
            base.OnShown(e);
        }

        private void OnOK(object sender, EventArgs e)
        {
            Cell.Value = JoinLines(textValue);
            Cell.LabelType = checkExpression.Checked ? EditorDataGrid.LabelTypeEnum.Expression : EditorDataGrid.LabelTypeEnum.Text;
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
            this.textValue = new TextBox();
            this.checkExpression = new CheckBox();
            this.buttonVariables = new ButtonVariableList();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // textValue
            // 
            this.textValue.AcceptsReturn = true;
            this.textValue.Location = new Point(12, 12);
            this.textValue.Multiline = true;
            this.textValue.Name = "textValue";
            this.textValue.ScrollBars = ScrollBars.Both;
            this.textValue.Size = new Size(355, 63);
            this.textValue.TabIndex = 0;
            // 
            // checkExpression
            // 
            this.checkExpression.AutoSize = true;
            this.checkExpression.Location = new Point(12, 85);
            this.checkExpression.Name = "checkExpression";
            this.checkExpression.Size = new Size(82, 17);
            this.checkExpression.TabIndex = 1;
            this.checkExpression.Text = "Выражение";
            this.checkExpression.UseVisualStyleBackColor = true;
            // 
            // buttonVariables
            // 
            this.buttonVariables.EditControl = this.textValue;
            this.buttonVariables.Location = new Point(267, 81);
            this.buttonVariables.Name = "buttonVariables";
            this.buttonVariables.Size = new Size(100, 23);
            this.buttonVariables.TabIndex = 2;
            this.buttonVariables.Text = "Переменные";
            this.buttonVariables.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(217, 116);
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
            this.buttonCancel.Location = new Point(295, 116);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(72, 27);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // LabelProperties
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(380, 155);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonVariables);
            this.Controls.Add(this.checkExpression);
            this.Controls.Add(this.textValue);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LabelProperties";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Свойства надписи";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
