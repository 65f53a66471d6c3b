/*
 * A custom-drawn list in which clicking a row toggles that item in a separate selection list.
 * OnPaint draws rows starting at the scroll bar's value and highlights selected ones, and OnClick
 * maps the mouse Y back to an item index with the same arithmetic. The scroll range and visibility
 * are recomputed only when a paint sees the item count change. Reading Items or SelectedItems
 * queues a repaint, so callers who edit the returned lists see the result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Anketa
{
    class MultiSelectListBox : Control
    {
        protected List<Object> m_SelectedItems = new List<Object>();
        public List<Object> SelectedItems
        {
            get
            {
                // Invalidate only queues a repaint, so the paint runs after the caller's edits to
                // the returned list and draws them.
                Invalidate();
                return m_SelectedItems;
            }
        }

        protected List<Object> m_Items = new List<Object>();
        public List<Object> Items
        {
            get
            {
                Invalidate();
                return m_Items;
            }
        }

        /// <summary>
        /// This int field hides Control.Padding; it is the pixel inset used both for drawing text
        /// and for the click hit test.
        /// </summary>
        protected int Padding = 2;

        protected VScrollBar VerticalScroll = new VScrollBar();

        public MultiSelectListBox()
        {
            Size = new Size(50, 30);

            VerticalScroll.Location = new Point(Width - VerticalScroll.Width - 1, 1);
            VerticalScroll.Size = new Size(VerticalScroll.Width, Height - 2);
            VerticalScroll.Anchor = AnchorStyles.Bottom | AnchorStyles.Right | AnchorStyles.Top;
            VerticalScroll.SmallChange = 1;
            // With LargeChange 1 the scroll bar's Value can reach Maximum itself. For example, 10
            // items with 4 visible lines gives Maximum 6, so the top row can go up to item 6 and
            // show items 6 to 9.
            VerticalScroll.LargeChange = 1;
            VerticalScroll.Minimum = 0;
            VerticalScroll.Enabled = true;
            VerticalScroll.ValueChanged += new EventHandler(VerticalScroll_ValueChanged);

            Padding = 2;
            Controls.Add(VerticalScroll);
        }

        protected int GetLineHeight()
        {
            // A separate Graphics is created here because OnPaint and OnClick call this overload.
            Graphics G = CreateGraphics();
            int Height = GetLineHeight(G);
            G.Dispose();
            return Height;
        }

        protected int GetLineHeight(Graphics G)
        {
            return (int)G.MeasureString("Q", Font).Height;
        }

        private void VerticalScroll_ValueChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            Graphics G = pevent.Graphics;

            Pen Border = new Pen(SystemColors.ControlDark);
            G.DrawRectangle(Border, 0, 0, Width - 1, Height - 1);
            Border.Dispose();

            Brush Background = new SolidBrush(BackColor);
            G.FillRectangle(Background, pevent.ClipRectangle.Left + 1, pevent.ClipRectangle.Top + 1, pevent.ClipRectangle.Width - 2, pevent.ClipRectangle.Height - 2);
            Background.Dispose();
        }

        protected int OldItemsCount = 0;

        protected void UpdateScrollers()
        {
            int LineHeight = GetLineHeight();
            // Only whole lines count: Height 30, Padding 2 and line height 13 give (30 - 4) / 13 =
            // 2.
            int NumLines = (Height - Padding * 2) / LineHeight;

            VerticalScroll.Maximum = Math.Max(0, m_Items.Count - NumLines);

            if (NumLines >= Items.Count)
            {
                VerticalScroll.Visible = false;
            }
            else
            {
                VerticalScroll.Visible = true;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics G = e.Graphics;

            Pen Border = new Pen(SystemColors.ControlDark);
            G.DrawRectangle(Border, 0, 0, Width - 1, Height - 1);
            Border.Dispose();

            Brush Background = new SolidBrush(BackColor);
            G.FillRectangle(Background, 1, 1, Width - 2, Height - 2);
            Background.Dispose();

            int LineHeight = GetLineHeight();

            // The scroll range depends only on the count here, so it is refreshed when the count
            // differs from the one recorded at the last paint.
            if (OldItemsCount != m_Items.Count)
            {
                UpdateScrollers();
                OldItemsCount = m_Items.Count;
            }

            Brush TextColor = new SolidBrush(ForeColor);
            Brush SelectionColor = new SolidBrush(SystemColors.Highlight);

            int x = Padding;
            int y = Padding;

            // Rows above the scroll value are skipped; rows past the bottom are still drawn and
            // fall outside the control.
            for (int i = VerticalScroll.Value; i < m_Items.Count; i++)
            {
                Object Item = m_Items[i];

                if (m_SelectedItems.Contains(Item))
                {
                    G.FillRectangle(SelectionColor, 1, y, Width - 2, LineHeight);
                }
                
                // This limits the last partly visible row so its text stops at the bottom padding.
                int MaxDrawingHeight = Math.Min(Height - Padding - y, LineHeight);
                G.DrawString(Item.ToString(), Font, TextColor, new Rectangle(x, y, Width - Padding * 2, MaxDrawingHeight));

                y += LineHeight;
            }

            SelectionColor.Dispose();
            TextColor.Dispose();

            base.OnPaint(e);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            int RealY = PointToClient(MousePosition).Y;
            int LineHeight = GetLineHeight();

            // This inverts the paint layout: with Value 3, Padding 2 and line height 13, a click
            // at Y 30 gives 3 + 28 / 13 = 5.
            int Index = VerticalScroll.Value + (RealY - Padding) / LineHeight;

            if (Index >= m_Items.Count)
            {
                return;
            }

            // Selection is tested by equality, so equal items appearing twice in Items are
            // selected and highlighted together.
            if (m_SelectedItems.Contains(m_Items[Index]))
            {
                m_SelectedItems.Remove(m_Items[Index]);
            }
            else
            {
                m_SelectedItems.Add(m_Items[Index]);
            }

            Invalidate();
        }
    }
}
