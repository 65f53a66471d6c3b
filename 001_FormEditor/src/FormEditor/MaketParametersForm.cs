/*
 * Dialog that edits two positive integers, a column count and a row count. The caller sets
 * ColumnCount and RowCount before showing it, and OnLoad copies them into the text boxes. Each
 * box's Validating handler keeps focus in the box until its text parses to a number from 1 through
 * 200. OnOK then parses both boxes back into the fields and closes with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace FormEditor
{
    public class MaketParametersForm : Form
    {
        /// <summary>
        /// Input before the dialog loads and output after OK; cancelling leaves both fields as the
        /// caller set them.
        /// </summary>
        public int ColumnCount;
        public int RowCount;

        private IContainer components;
        private Label label1;
        private TextBox textColumnCount;
        private Label label2;
        private TextBox textRowCount;
        private Button buttonOK;
        private Button buttonCancel;
        private ErrorProvider errorProvider1;

        public MaketParametersForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            textColumnCount.Text = ColumnCount.ToString();
            textRowCount.Text = RowCount.ToString();
            base.OnLoad(e);
        }

        void OnCancel(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void OnOK(object sender, EventArgs e)
        {
            RowCount = int.Parse(textRowCount.Text);
            ColumnCount = int.Parse(textColumnCount.Text);
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Text that int.Parse rejects and numbers outside 1..200 both end in the catch, so "abc",
        /// "0" and "201" all cancel the focus change and show the error. Clear runs first and
        /// removes any error shown on either box.
        /// </summary>
        private void OnColumnCountValidating(object sender, CancelEventArgs e)
        {
            try
            {
                e.Cancel = false;
                errorProvider1.Clear();
                int value = int.Parse(textColumnCount.Text);
                if (value <= 0 || value > 200) { throw new Exception(); }
            }
            catch(Exception)
            {
                e.Cancel = true;
                errorProvider1.SetError(textColumnCount,"Укажите целое число от 0 до 200");
            }
        }

        /// <summary>
        /// Same check as the column handler, applied to the row box.
        /// </summary>
        private void OnRowCountValidating(object sender, CancelEventArgs e)
        {
            try
            {
                e.Cancel = false;
                errorProvider1.Clear();
                int value = int.Parse(textRowCount.Text);
                if (value <= 0 || value > 200) { throw new Exception(); }
            }
            catch (Exception)
            {
                e.Cancel = true;
                errorProvider1.SetError(textRowCount, "Укажите целое число от 0 до 200");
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

        /// <summary>
        /// Cancel has CausesValidation turned off, so the dialog can close while a box still holds
        /// invalid text.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.label1 = new Label();
            this.textColumnCount = new TextBox();
            this.label2 = new Label();
            this.textRowCount = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.errorProvider1 = new ErrorProvider(this.components);
            ((ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(11, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(49, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Ширина:";
            // 
            // textColumnCount
            // 
            this.textColumnCount.Location = new Point(66, 6);
            this.textColumnCount.Name = "textColumnCount";
            this.textColumnCount.Size = new Size(91, 20);
            this.textColumnCount.TabIndex = 0;
            this.textColumnCount.Validating += new CancelEventHandler(this.OnColumnCountValidating);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 32);
            this.label2.Name = "label2";
            this.label2.Size = new Size(48, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Высота:";
            // 
            // textRowCount
            // 
            this.textRowCount.Location = new Point(66, 29);
            this.textRowCount.Name = "textRowCount";
            this.textRowCount.Size = new Size(91, 20);
            this.textRowCount.TabIndex = 1;
            this.textRowCount.Validating += new CancelEventHandler(this.OnRowCountValidating);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(14, 59);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(65, 26);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "ОК";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.OnOK);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(92, 59);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(65, 26);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.OnCancel);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // MaketParametersForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(186, 97);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textRowCount);
            this.Controls.Add(this.textColumnCount);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MaketParametersForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Параметры макета";
            ((ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
