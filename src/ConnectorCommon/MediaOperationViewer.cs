/*
 * A scrolling list control that runs a batch of MediaAsyncOperation objects a few at a time and
 * paints each one as a row with its title and a progress bar, check image or abort image.
 * StartOperations appends operations to both the display list and a pending queue and starts the
 * 500 ms timer. Each tick drops operations that have left the Running state, starts at most one
 * queued operation while fewer than ParallelOperation are running, and repaints. When nothing is
 * running or queued, the display list is cleared, the timer stops and Completed is raised. OnPaint
 * and the scroll bar share nFirst, the pixel offset of the first visible row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Obvivia.ConnectorCommon
{
    public partial class MediaOperationViewer : UserControl
    {
        /// <summary>
        /// Every operation passed to StartOperations, in order; painting and StopOperations walk
        /// this list, and it is emptied only when the whole batch has finished.
        /// </summary>
        private List<MediaAsyncOperation> lstOperations = new List<MediaAsyncOperation>();
        /// <summary>
        /// Operations started by the timer that have not yet been seen leaving the Running state;
        /// its size is what ParallelOperation limits.
        /// </summary>
        private List<MediaAsyncOperation> lstCurrent = new List<MediaAsyncOperation>();
        /// <summary>
        /// Operations not yet started, taken out in first-in, first-out order, one per tick.
        /// </summary>
        private Queue<MediaAsyncOperation> queRemaining = new Queue<MediaAsyncOperation>();
        /// <summary>
        /// Kept in the range 1 to 16 by the ParallelOperation setter.
        /// </summary>
        private int nMaxOperations = 2;
        /// <summary>
        /// Scroll offset in pixels, clamped in OnPaint to 0 through total row height minus client
        /// height.
        /// </summary>
        private int nFirst = 0;

        public event EventHandler Completed;

        public MediaOperationViewer()
        {
            this.InitializeComponent();

            // Double buffering with all painting done in WM_PAINT avoids flicker from the
            // twice-a-second Invalidate, and ResizeRedraw repaints the rows when the width
            // changes.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            // Asks every listed operation to cancel once the window handle is gone.
            StopOperations();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                g.SmoothingMode = SmoothingMode.AntiAlias;

                Rectangle rc = ClientRectangle;
                // Row height is one and a half times the measured height of "X"; a 13 px
                // measurement gives 13*3/2 = 19 px rows after integer division.
                Size sz = Size.Ceiling(g.MeasureString("X", this.Font));
                int nHeight = sz.Height * 3 / 2;
                int nTotal = lstOperations.Count * nHeight;

                if (nTotal <= rc.Height)
                {
                    // hide scroll bar
                    vScrollBar1.Visible = false;
                }
                else
                {
                    vScrollBar1.SmallChange = nHeight;
                    vScrollBar1.LargeChange = rc.Height;
                    // With LargeChange equal to the visible height, Maximum one past the total
                    // lets the thumb reach roughly nTotal - rc.Height, the same limit nFirst is
                    // clamped to. For 10 rows of 19 px in 100 px: nTotal 190, nMax 90.
                    vScrollBar1.Maximum = nTotal + 1;
                    int nMax = nTotal - rc.Height;
                    if (nFirst < 0)
                        nFirst = 0;
                    if (nFirst > nMax)
                        nFirst = nMax;
                    vScrollBar1.Value = nFirst;
                    vScrollBar1.Visible = true;

                    // Rows are narrowed so the scroll bar does not cover their right side.
                    rc.Width -= vScrollBar1.Width;
                }

                // The first row starts nFirst pixels above the top; rows outside the client area
                // are still drawn and clipped by the Graphics.
                int nTop = -nFirst;
                foreach (MediaAsyncOperation oper in lstOperations)
                {
                    Rectangle rcItem = new Rectangle(0, nTop, rc.Width, nHeight);
                    DrawItem(g, rcItem, oper);
                    nTop += nHeight;
                }

                base.OnPaint(e);
            }
            catch (Exception ex)
            {
                // Any exception while painting is written to the console and swallowed, so one bad
                // item does not stop later paints.
                Console.WriteLine(ex.Message);
            }
        }

        private void DrawItem(Graphics g, Rectangle rc, MediaAsyncOperation oper)
        {
            try
            {
                // The status area on the right is 120 x 16 px; the title gets the rest minus three
                // 4 px margins, so a 227 px row leaves 227 - 120 - 12 = 95 px for the title.
                int nWidth = 120;
                int nHeight = 16;
                int nMargin = 4;

                Size sz = Size.Ceiling(g.MeasureString(oper.Title, this.Font));

                // The title is centred vertically in the row using its measured height.
                Rectangle rcTitle = new Rectangle(nMargin, rc.Top + (rc.Height - sz.Height) / 2,
                    rc.Width - nWidth - nMargin * 3, sz.Height);

                StringFormat fmt = new StringFormat(StringFormatFlags.NoWrap);
                // A title that does not fit stays on one line and ends with an ellipsis.
                fmt.Trimming = StringTrimming.EllipsisCharacter;
                g.DrawString(oper.Title, this.Font, Brushes.Black, rcTitle, fmt);
                fmt.Dispose();

                Rectangle rcPercent = new Rectangle(rc.Right - nMargin - nWidth, rc.Top + (rc.Height - nHeight) / 2,
                                   nWidth, nHeight);
                switch (oper.CurrentState)
                {
                    case MediaAsyncOperation.State.Aborted:
                        // Aborted and Complete states draw a 16 x 16 image at the right end of the
                        // status area: X moves to Right - 16 and the width becomes the height.
                        rcPercent.X = rcPercent.Right - nHeight;
                        rcPercent.Width = rcPercent.Height;
                        g.DrawImage(picAbort.Image, rcPercent);
                        break;

                    case MediaAsyncOperation.State.Complete:
                        rcPercent.X = rcPercent.Right - nHeight; // adjust to the right
                        rcPercent.Width = rcPercent.Height;
                        g.DrawImage(picCheck.Image, rcPercent);
                        break;

                    case MediaAsyncOperation.State.Running:
                        Rectangle rcLarge = rcPercent;
                        // The fill width is 120 times Percent, truncated, so a Percent of 0.25
                        // fills 30 px, while the gray outline keeps the full box; states not
                        // listed draw no status.
                        rcPercent.Width = (int)(nWidth * oper.Percent);
                        g.FillRectangle(Brushes.LightBlue, rcPercent);
                        g.DrawRectangle(Pens.Gray, rcLarge);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // check which operation is in progress
                foreach (MediaAsyncOperation oper in lstCurrent.ToArray())
                {
                    // Any state other than Running frees a slot. Iterating over a copy allows
                    // removal from lstCurrent during the loop.
                    if (oper.CurrentState != MediaAsyncOperation.State.Running)
                    {
                        lstCurrent.Remove(oper);
                    }
                }

                // start one more operation while below the maximum
                if (lstCurrent.Count < nMaxOperations && queRemaining.Count > 0)
                {
                    // Only one operation starts per tick, so filling four slots takes four ticks
                    // of 500 ms.
                    MediaAsyncOperation op = queRemaining.Dequeue();
                    op.Start();
                    lstCurrent.Add(op);
                }

                // if all finished, send completed message
                if (lstCurrent.Count == 0 && queRemaining.Count == 0)
                {
                    // An empty batch reaches this point on the first tick and raises Completed at
                    // once. Clearing lstOperations removes every row from the display.
                    lstOperations.Clear();
                    timer1.Stop();

                    if (Completed != null)
                        Completed(this, EventArgs.Empty);
                }

                // Repaints on every tick so the progress bars move.
                Invalidate();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void vScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            // start position
            nFirst = e.NewValue;
            // Repaints with the new offset; OnPaint clamps it.
            Invalidate();
        }

        /// <summary>
        /// Operations are appended, so a second call while a batch is running extends that batch.
        /// Nothing starts here; the timer's ticks start them.
        /// </summary>
        public void StartOperations(MediaAsyncOperation[] Operations)
        {
            foreach (MediaAsyncOperation op in Operations)
            {
                lstOperations.Add(op);
                queRemaining.Enqueue(op);
            }
            timer1.Start();
        }

        public void StopOperations()
        {
            try
            {
                // Cancel is called on every listed operation, including finished and still-queued
                // ones, while the queue and timer are left as they are. An exception from one
                // Cancel skips the rest.
                foreach (MediaAsyncOperation op in lstOperations)
                {
                    op.Cancel();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public int ParallelOperation
        {
            get
            {
                return nMaxOperations;
            }
            set
            {
                // Values are clamped, so 0 becomes 1 and 40 becomes 16; a new value applies from
                // the next tick.
                if (value < 1)
                    value = 1;
                if (value > 16)
                    value = 16;
                nMaxOperations = value;
            }
        }
    }
}
