/*
 * Progress window for the map import. The importing thread sets the step count, then reports each
 * step and its text, and finally closes the window, with every call routed through run. The Stop
 * button disables itself and calls the action passed to SetStoper.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Map
{
    /// <summary>
    /// Import progress window. It is created and shown on a thread of its own, and its public
    /// methods are called from the importing thread, so they pass their work to the window's
    /// thread.
    /// </summary>
    class ProgressForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelStep;
        private ProgressBar progressBar;
        private Button buttonStop;

        /// <summary>
        /// Set from the importing thread and read on the window's thread when Stop is clicked; when
        /// it is null, Stop only changes the label.
        /// </summary>
        private Action stoper;

        public ProgressForm()
        {
            InitializeComponent();
            // The handle belongs to the creating thread from here on, so calls from the importing
            // thread are queued until the dialog runs.
            CreateHandle();
        }

        public void SetProgressStepCount(int count)
        {
            run(delegate { progressBar.Maximum = count; });
        }

        /// <summary>
        /// The Stop button calls stoper.
        /// </summary>
        public void SetStoper(Action stoper)
        {
            this.stoper = stoper;
        }

        public void Set(int step, string text)
        {
            run(delegate
            {
                // step must stay between 0 and the count last set, or the ProgressBar throws on
                // the window's thread.
                progressBar.Value = step;
                labelStep.Text = text;
            });
        }

        public void CloseForm()
        {
            run(Close);
        }

        void run(MethodInvoker action)
        {
            // BeginInvoke returns without waiting, so the importing thread never blocks on the
            // window.
            if (InvokeRequired) BeginInvoke(action);
            else action();
        }

        private void OnStop(object sender, EventArgs e)
        {
            // Disabling the button first keeps a second click from calling stoper again.
            buttonStop.Enabled = false;
            labelStep.Text = "Остановка...";
            if (stoper != null) stoper();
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
            this.labelStep = new Label();
            this.progressBar = new ProgressBar();
            this.buttonStop = new Button();
            this.SuspendLayout();
            // 
            // labelStep
            // 
            this.labelStep.Location = new Point(12, 9);
            this.labelStep.Name = "labelStep";
            this.labelStep.Size = new Size(330, 18);
            this.labelStep.TabIndex = 0;
            this.labelStep.Text = "Подготовка";
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(12, 32);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(330, 20);
            this.progressBar.TabIndex = 1;
            // 
            // buttonStop
            // 
            this.buttonStop.Location = new Point(267, 62);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new Size(75, 26);
            this.buttonStop.TabIndex = 2;
            this.buttonStop.Text = "Стоп";
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Click += new EventHandler(this.OnStop);
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(354, 108);
            this.ControlBox = false;
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelStep);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "ProgressForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Импорт карты";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
