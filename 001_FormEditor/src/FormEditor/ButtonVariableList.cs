/*
 * A button that opens a context menu of variable descriptions when clicked, and puts the chosen
 * variable's name into the attached TextBox in place of its selection. The constructor builds the
 * menu once, from two fixed entries plus one entry for each nonblank line of the form variables
 * file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;

namespace FormEditor
{
    class ButtonVariableList : Button
    {
        public TextBox m_EditControl;

        public TextBox EditControl
        {
            get { return m_EditControl; }
            set { m_EditControl = value; }
        }
        
        /// <summary>
        /// Maps each menu caption (the key) to the text inserted for it (the value). Sorting by key
        /// makes the menu alphabetical. Add throws on a duplicate caption, so two file lines that
        /// yield the same caption stop the constructor.
        /// </summary>
        protected SortedDictionary<string, string> VarDescr = new SortedDictionary<string, string>();

        public ButtonVariableList()
        {
            VarDescr.Add("Наименование клиента", "Client.Name");
            VarDescr.Add("Адрес клиента", "Client.Address");


            if (File.Exists(Program.FormVariablesFilePath))
            {
                string[] Lines = File.ReadAllLines(Program.FormVariablesFilePath, Encoding.Default);
                string s, t;

                foreach (string v in Lines)
                {
                    if (v.Length == 0)
                        continue;

                    s = "";

                    // The inserted name keeps at most 13 characters after its prefix, or 13
                    // characters of a line with no prefix. For example,
                    // "Client.Credit_Limit_Amount" inserts "Client.Credit_Limit_" under the
                    // caption "Credit Limit Amount".
                    if (v.Length > 13)
                        t = v.Substring(0, 13);
                    else
                        t = v;

                    if (v.IndexOf("Client.") != -1)
                    {
                        s = v.Substring(7, v.Length - 7);
                        
                        if (s.Length>13)
                            t = "Client." + s.Substring(0, 13);
                        else
                            t = v;
                    }

                    if (v.IndexOf("Good.") != -1)
                    {
                        s = v.Substring(5, v.Length - 5);

                        if (s.Length > 13)
                            t = "Good." + s.Substring(0, 13);
                        else
                            t = v;
                    }

                    
                    s = s.Replace("_", " ");
                    
                    if (s.Length > 0)
                        VarDescr.Add(s, t);
                    else
                        VarDescr.Add(v, t);
                }
            }
                       
            this.ContextMenu = new ContextMenu();
            foreach (string Key in VarDescr.Keys)
            {
                this.ContextMenu.MenuItems.Add(Key, new EventHandler(OnVarSelect));
            }
        }        
        
        /// <summary>
        /// Finds the inserted text by the clicked item's caption. It does nothing when no TextBox
        /// is attached.
        /// </summary>
        private void OnVarSelect(object sender, System.EventArgs e)
        {
            if (EditControl == null)
                return;

            EditControl.SelectedText = VarDescr[((MenuItem)sender).Text];
        }

        /// <summary>
        /// Shows the menu at the button's bottom-left corner, just below it.
        /// </summary>
        protected override void OnClick(System.EventArgs e)
        {
            base.OnClick(e);
            this.ContextMenu.Show(this, new Point(0, this.Height));
        }

    }
}
