using System;
using System.IO;
using System.Windows.Forms;

namespace FormEditor
{
    static class Program
    {
        /// <summary>
        /// Form variables offered by ButtonVariableList and given sample values in the preview: a
        /// text file beside the executable, one variable name per line.
        /// </summary>
        public static readonly string FormVariablesFilePath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FormVariables.txt");

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
