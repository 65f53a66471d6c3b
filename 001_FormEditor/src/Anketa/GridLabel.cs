/*
 * Renders multi-line text in a control, doing its own word wrap and vertical alignment instead of
 * leaving them to GDI+. Whenever the text, font or size changes, WordWrapText measures the text
 * against the current width and rebuilds TextStrs, the already-broken lines joined by CRLF.
 * OnPaint then draws only TextStrs, with wrapping turned off, so both methods depend on TextStrs
 * being kept current.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Anketa
{
    public class GridLabel : System.Windows.Forms.Control
    {
        /// <summary>
        /// Both alignments default to Near, because that is the zero value of StringAlignment.
        /// </summary>
        public System.Drawing.StringAlignment HAlignment;
        public StringAlignment VAlignment;

        /// <summary>
        /// Cached wrapped text: the lines are separated by "\r\n" and contain no further breaks.
        /// </summary>
        protected string TextStrs = "";

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            WordWrapText();
        }

        public override System.Drawing.Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                WordWrapText();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            WordWrapText();
        }

        /// <summary>
        /// Splits the text into paragraphs at '\n' and breaks each paragraph word by word until it
        /// fits Width. The words that are cut off go into prevstr, and pfn holds the space that was
        /// removed. For example, if "aa bb cc" is too wide, the first cut gives text "aa bb" and
        /// prevstr "cc". The second cut puts the held space back, giving prevstr "bb cc" and text
        /// "aa". The space at the line break itself is dropped.
        /// </summary>
        protected void WordWrapText()
        {
            TextStrs = "";
            // A zero width or empty text leaves TextStrs empty, so OnPaint draws nothing.
            if (Width == 0 || Text.Length == 0) return;

            System.Drawing.Graphics g = this.CreateGraphics();

            string TextStr = this.Text.Replace("\r", "");
            char[] p1 = { '\n' };
            string[] textstrs = TextStr.Split(p1);
            char[] p2 = { ' ' };

            System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();

            foreach (string sampleStr in textstrs)
            {
                string text = sampleStr;
                string prevstr = "";
                char pfn = '\0';
                do
                {
                    while (g.MeasureString(text, this.Font).Width > Width)
                    {
                        // Stops trimming at one character, so a glyph wider than the control still
                        // gets its own line and the loop ends.
                        if (text.Length <= 1) break;
                        int pos = text.LastIndexOfAny(p2);
                        // A word with no spaces is cut from the end one character at a time.
                        if (pos < 0)
                        {
                            pos = text.Length - 1;
                            if(pfn!='\0'&&prevstr.Length>0) prevstr=pfn+prevstr;
                            prevstr = text.Substring(pos) + prevstr;
                            text = text.Substring(0, pos);
                            pfn = '\0';
                        }
                        else
                        {
                            if (pfn != '\0' && prevstr.Length > 0) prevstr = pfn + prevstr;
                            pfn = text[pos];
                            prevstr = text.Substring(pos+1) + prevstr;
                            text = text.Substring(0, pos);
                        }
                    }

                    // An empty paragraph still adds one empty line here, except at the start,
                    // where no separator is added yet.
                    if (TextStrs.Length > 0) TextStrs += "\r\n";
                    TextStrs += text;
                    text = prevstr;
                    prevstr = "";
                } while (text.Length > 0);
            }

            g.Dispose();
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            System.Drawing.Graphics g = e.Graphics;

            System.Drawing.Brush brush = new System.Drawing.SolidBrush(this.ForeColor);
            RectangleF rf = new RectangleF(0, 0, Width, Height);
            System.Drawing.StringFormat sf = new StringFormat();
            // Vertical offset: the height of "Q" times the line count gives the text height. With
            // Height 100, a line height of 15 and 3 lines, Center shifts the text by 27 and Far by
            // 55.
            if (this.VAlignment != StringAlignment.Near)
            {
                string TextStr = this.TextStrs.Replace("\r", "");
                char[] p1 = { '\n' };
                string[] textstrs = TextStr.Split(p1);

                int h = (int)g.MeasureString("Q", Font).Height;
                int totalHeight = h * textstrs.Length;

                int addY = 0;

                if (VAlignment == StringAlignment.Far)
                {
                    addY = (int)rf.Height - totalHeight;
                }
                if (this.VAlignment == StringAlignment.Center)
                {
                    addY = (int)((rf.Height - totalHeight) / 2);
                }
                // If the text is taller than the control, the offset is negative and is ignored,
                // so the text stays at the top.
                if (addY > 0)
                {
                    rf.Y += addY;
                    rf.Height -= addY;
                }
            }
            
            // LineAlignment stays Near because the vertical offset is already applied to rf.
            // NoWrap stops GDI+ from wrapping the lines a second time.
            sf.LineAlignment = StringAlignment.Near;
            sf.Alignment = HAlignment;
            sf.FormatFlags = StringFormatFlags.NoWrap;
            g.DrawString(TextStrs, this.Font, brush, rf, sf);
            brush.Dispose();
            sf.Dispose();
        }

        private System.ComponentModel.Container components = null;

        public GridLabel()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
            
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

    }
}
