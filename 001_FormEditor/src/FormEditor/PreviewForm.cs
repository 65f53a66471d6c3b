/*
 * Preview window whose whole client area is one AnketaControl; a caller creates it and passes
 * layout XML to Init, which hands the text to the control unchanged and returns the control's
 * success flag, then shows the form centred on its parent.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Anketa;

namespace FormEditor
{
    /// <summary>
    /// Shows a layout as the form that is filled in.
    /// </summary>
    internal class PreviewForm : Form
    {
        private IContainer components = null;
        private AnketaControl anketa;

        public PreviewForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the form from the layout XML; false when the layout cannot be read.
        /// </summary>
        public bool Init(string LayoutXml)
        {
            return anketa.Init(LayoutXml);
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
            this.anketa = new AnketaControl();
            this.SuspendLayout();
            // 
            // anketa
            // 
            this.anketa.BackColor = Color.White;
            this.anketa.Dock = DockStyle.Fill;
            this.anketa.Location = new Point(0, 0);
            this.anketa.Name = "anketa";
            this.anketa.Size = new Size(584, 462);
            this.anketa.TabIndex = 0;
            // 
            // PreviewForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(584, 462);
            this.Controls.Add(this.anketa);
            this.Name = "PreviewForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Просмотр анкеты";
            this.ResumeLayout(false);
        }
    }
}
