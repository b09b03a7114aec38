using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace Obvivia.ConnectorCommon
{
    // Defines a scrolling user control which shows thumbnails of items at a sized aspect
    // ratio.  This control handles all the fancy stuff, including scrolling, alignment and
    // item drawing.  It provides a virtual version of the List control for storing/managing
    // item collections and image loads.

    internal class DisplayList : UserControl
    {
        /// <summary>
        /// Selection behaviour: None keeps nothing selected, Single keeps at most one item from
        /// mouse clicks, Multi allows Ctrl toggling and Shift ranges.
        /// </summary>
        public enum SelectMode
        {
            None,
            Multi,
            Single,
        }

        /// <summary>
        /// Items in display order. Layout, hit testing and Shift ranges all use this order.
        /// </summary>
        private List<DisplayListItem> lstItems = new List<DisplayListItem>();

        /// <summary>
        /// Pixel sizes. nItemSize is the target cell size along the non-scrolling axis, nPadding
        /// the gap between cells, and nMargin the border inside the client area.
        /// </summary>
        private int nMargin = 4, nPadding = 5, nItemSize = 120;
        /// <summary>
        /// Width divided by height for each cell. IconAspect keeps it between 0.1 and 10, so the
        /// division in vertical layout never hits zero.
        /// </summary>
        private float nItemAspect = 1;

        private bool bVerticalScroll = true;

        private SelectMode nSelectMode = DisplayList.SelectMode.Multi;

        /// <summary>
        /// Compared with dtLastRedrawRequest in timerRedraw_Tick to decide between a full redraw
        /// and queued partial invalidations.
        /// </summary>
        private DateTime dtLastPaint = DateTime.Now;

        /// <summary>
        /// Items waiting for the background thread. OnPaint clears it, so only items from the most
        /// recent paint get loaded.
        /// </summary>
        private Queue<DisplayListItem> queBackground = new Queue<DisplayListItem>();
        /// <summary>
        /// Rectangles queued by non-UI threads. They are invalidated on the next timer tick because
        /// Invalidate must run on the UI thread.
        /// </summary>
        private List<Rectangle> lstBackgroundRedraw = new List<Rectangle>();

        private DateTime dtLastRedrawRequest = DateTime.MinValue;
        /// <summary>
        /// The background thread sleeps until this moment before taking the next item.
        /// </summary>
        private DateTime dtPostponeBackground = DateTime.MinValue;

        // First visible offset and total content size along the scroll direction
        private int nFirst;
        /// <summary>
        /// Recomputed on every paint, so it is only valid after at least one paint.
        /// </summary>
        private int nTotal;

        private IContainer components;

        private VScrollBar vScroll;
        private System.Windows.Forms.Timer timerRedraw;
        private HScrollBar hScroll;

        public DisplayList()
        {
            InitializeComponent();

            // Eliminate flicker
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.UserPaint, true);

            // Created here rather than beside its field so the background thread always has an
            // event to wait on.
            evtBackground = new AutoResetEvent(false);

            // Only one scrollbar is visible at a time. IsVerticalScroll keeps them in step.
            vScroll.Visible = bVerticalScroll;
            hScroll.Visible = !bVerticalScroll;
        }

        // Process selection changes
        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                // Make sure we're focused
                this.Focus();

                // A click on empty space gives null, which AddSelected treats as a clear.
                DisplayListItem hit = HitTest(e.X, e.Y);
                AddSelected(hit);
                // Raised after every mouse down, even when the selection did not change.
                SignalItemSelected();
            }
            catch (Exception ex)
            {
                Obvivia.Interfaces.MediaExchange.MediaErrorLog.Log(ex);
            }
            finally
            {
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// Uses each item's LastDraw rectangle from the previous paint, so results match what was
        /// last drawn. The first item in list order wins.
        /// </summary>
        public DisplayListItem HitTest(int X, int Y)
        {
            foreach (DisplayListItem itm in lstItems)
            {
                if (itm.HitTest(X, Y))
                    return itm;
            }

            return null;
        }

        /// <summary>
        /// Applies modifier-key rules to a click. A null Hit clears the selection unless Ctrl or
        /// Shift is held in Multi mode.
        /// </summary>
        private void AddSelected(DisplayListItem Hit)
        {
            // Extend selection if possible

            Keys kys = ModifierKeys;

            // Short circuit if no selection allowed
            if (nSelectMode == SelectMode.None)
            {
                ClearSelection();
                return;
            }

            // If we click the selected item again, switch modes
            bool bAlreadySelected = (Hit != null) && (Hit.Selected);

            // No mods, but already selected - just leave it
            if (kys == 0)
            {
                // A plain click on an already selected item returns before the clear, so a
                // multi-selection survives a click on one of its members.
                if (bAlreadySelected)
                {
                    Hit.Selected = true;
                    return;
                }
            }

            // Without Ctrl or "Multi", clear previous selection
            if ((kys == 0) || (nSelectMode != DisplayList.SelectMode.Multi))
                ClearSelection();

            // Item click
            if (Hit != null)
            {
                // Left click or Ctrl/left click
                if ((kys == 0) || ((kys & Keys.Control) != 0))
                {
                    // With no modifiers the selection was just cleared, so this toggle always
                    // selects the item.
                    if (Hit != null)
                        Hit.Selected = !Hit.Selected;
                }

                // Shift/left click
                else if ((kys & Keys.Shift) != 0)
                {
                    // No previous selection?
                    DisplayListItem[] arySelected = SelectedItems;
                    // Shift with nothing selected acts as a plain select.
                    if (arySelected.Length == 0)
                    {
                        Hit.Selected = true;
                        return;
                    }

                    // Walk from first to last, marking everything in between
                    int nStart = lstItems.IndexOf(arySelected[arySelected.Length - 1]);
                    int nEnd = lstItems.IndexOf(Hit);

                    // Swap so the loop always runs forwards whichever side of the anchor was
                    // clicked.
                    if (nEnd < nStart)
                    {
                        int nSwap = nEnd;
                        nEnd = nStart;
                        nStart = nSwap;
                    }

                    // Items between the ends are added to the selection. Nothing outside the range
                    // is cleared.
                    for (int x = nStart; x <= nEnd; x++)
                    {
                        DisplayListItem itm = lstItems[x];
                        itm.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Copy-free null check. Handlers run on the calling thread, which is the UI thread for
        /// mouse input.
        /// </summary>
        private void SignalItemSelected()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // If the background thread is allowed to continue processing new items in the
                // queue then we can end up downloading a lot of information that the user
                // ultimately can never see.  Better to eliminate the old ones and show the
                // new ones and let the user drive the correct image download.

                PurgeBackgroundQueue();

                // Used by timerRedraw_Tick to judge how long it has been since the screen was
                // refreshed.
                dtLastPaint = DateTime.Now;

                // First clear display
                Graphics g = e.Graphics;
                g.InterpolationMode = InterpolationMode.Bicubic;

                using (Brush brsFill = new SolidBrush(this.BackColor))
                    g.FillRectangle(brsFill, this.ClientRectangle);

                // Check for no items
                if (lstItems.Count == 0)
                {
                    // Both bars stay disabled until items exist. Layout never runs with zero
                    // items, so the row count is never zero.
                    vScroll.Enabled = false;
                    hScroll.Enabled = false;
                    return;
                }

                // Draw all the intersecting items
                if (bVerticalScroll)
                    OnPaintVertical(g);
                else
                    OnPaintHorizontal(g);
            }
            catch (Exception ex)
            {
                Obvivia.Interfaces.MediaExchange.MediaErrorLog.Log(ex);
            }
            finally
            {
                base.OnPaint(e);
            }
        }

        /// <summary>
        /// Lays items out left to right in rows and scrolls vertically. It updates nTotal, clamps
        /// nFirst and sets up the vertical scrollbar.
        /// </summary>
        private void OnPaintVertical(Graphics g)
        {
            // Work out columns based on client size.  Ignore vertical scrollbar
            Rectangle rcClient = this.ClientRectangle;
            // The scrollbar area is always reserved, even when scrolling is not needed, so columns
            // do not jump when the bar enables.
            rcClient.Width -= vScroll.Width;
            rcClient.Inflate(-nMargin, -nMargin);

            // This shows the number of columns we can get on a single line
            int nColumns = (int)Math.Floor((double)(rcClient.Width + nPadding) / (double)(nItemSize + nPadding));
            // A client narrower than one item still gets one column, which is then squeezed below
            // nItemSize.
            if (nColumns <= 0)
                nColumns = 1;

            // This shows the number of lines required
            int nRows = (int)Math.Ceiling((double)lstItems.Count / (float)nColumns);

            // Determine the width of each column
            int nColWidth = (int)Math.Floor((float)(rcClient.Width - (nPadding * (nColumns - 1))) / nColumns);

            // Set the height of each item based on the aspect parameter
            int nRowHeight = (int)((float)nColWidth / nItemAspect);

            // Determine the total height (as shown) (we shorten to remove the last padding)
            nTotal = (nRowHeight * nRows) + (nPadding * (nRows - 1));

            // Determine the maximum value in the scrolling area
            int nMax = Math.Max(nTotal - (rcClient.Height), 0);

            // Trim off the starting offset if too large
            if (nFirst > nMax)
                nFirst = nMax;

            // Start at the left of the content area
            int nLeft = rcClient.Left;

            // Please note that we grow beyond the client area - the clipping is performed later
            int nTop = rcClient.Top - nFirst;

            // This determines the end condition for the drawing.  I dislike
            // this, but can't think of a better way at the moment
            int nEnd = nColWidth * nColumns + (nPadding * (nColumns - 1));

            // Here we add 'nPadding * (nColumns - 1)' to account for the last padding that
            // should not have been there in the multiplication

            // Draw all the intersecting items
            foreach (DisplayListItem itm in lstItems)
            {
                // Target area
                Rectangle rcItem = new Rectangle(nLeft, nTop, nColWidth, nRowHeight);

                // Draw if intersect
                PaintItem(itm, g, this.Font, rcItem, rcClient);

                // Next item if still intersecting
                nLeft += nColWidth + nPadding;
                if (nLeft >= nEnd)
                {
                    // Start new row
                    nLeft = rcClient.Left;

                    // Shift by rectangle
                    nTop += nRowHeight + nPadding;
                }
            }

            // If no scrolling, turn off
            if (nMax == 0)
            {
                // The bar's Value is not reset here. nFirst was already clamped to 0 above.
                vScroll.Enabled = false;
                return;
            }

            // Set the scrollbar properties
            vScroll.Maximum = nTotal + 1;
            vScroll.LargeChange = rcClient.Height;
            vScroll.Value = nFirst;
            vScroll.Enabled = true;
        }

        /// <summary>
        /// Mirror of OnPaintVertical with axes swapped. Items fill columns top to bottom and it
        /// scrolls horizontally.
        /// </summary>
        private void OnPaintHorizontal(Graphics g)
        {
            // Work out rows based on client size.  Ignore horizontal scrollbar
            Rectangle rcClient = this.ClientRectangle;
            rcClient.Height -= hScroll.Height;
            rcClient.Inflate(-nMargin, -nMargin);

            // This shows the number of rows we can get on a single line
            int nRows = (int)Math.Floor((double)(rcClient.Height + nPadding) / (double)(nItemSize + nPadding));
            if (nRows <= 0)
                nRows = 1;

            // This shows the number of lines required
            int nColumns = (int)Math.Ceiling((double)lstItems.Count / (float)nRows);

            // Determine the height of each column
            int nColHeight = (int)Math.Floor((float)(rcClient.Height - (nPadding * (nRows - 1))) / nRows);

            // Set the width of each item based on the aspect parameter
            int nColWidth = (int)((float)nColHeight * nItemAspect);

            // Determine the total width (as shown) (we shorten to remove the last padding)
            nTotal = (nColWidth * nColumns) + (nPadding * (nColumns - 1));

            // Determine the maximum value in the scrolling area
            int nMax = Math.Max(nTotal - (rcClient.Width), 0);

            // Trim off the starting offset if too large
            if (nFirst > nMax)
                nFirst = nMax;

            // Start at the top of the content area
            int nTop = rcClient.Top;

            // Please note that we grow beyond the client area - the clipping is performed later
            int nLeft = rcClient.Left - nFirst;

            // This determines the end condition for the drawing.  I dislike
            // this, but can't think of a better way at the moment
            int nEnd = nColHeight * nRows + (nPadding * (nRows - 1));

            // Here we add 'nPadding * (nRows - 1)' to account for the last padding that
            // should not have been there in the multiplication

            // Draw all the intersecting items
            foreach (DisplayListItem itm in lstItems)
            {
                // Target area
                Rectangle rcItem = new Rectangle(nLeft, nTop, nColWidth, nColHeight);

                // Draw if intersect
                PaintItem(itm, g, this.Font, rcItem, rcClient);

                // Next item if still intersecting
                nTop += nColHeight + nPadding;
                if (nTop >= nEnd)
                {
                    // Start new row
                    nTop = rcClient.Top;

                    // Shift by rectangle
                    nLeft += nColWidth + nPadding;
                }
            }

            // If no scrolling, turn off
            if (nMax == 0)
            {
                hScroll.Enabled = false;
                return;
            }

            // Set the scrollbar properties
            hScroll.Maximum = nTotal + 1;
            hScroll.LargeChange = rcClient.Width;
            hScroll.Value = nFirst;
            hScroll.Enabled = true;
        }

        // Paints an item on the screen
        private void PaintItem(DisplayListItem TargetItem, Graphics g, Font f, Rectangle Bounds, Rectangle Viewable)
        {
            try
            {
                // Don't waste time with this guy if not visible
                if (Rectangle.Intersect(Bounds, Viewable).IsEmpty)
                {
                    // Record for invalidation
                    TargetItem.LastDraw = Bounds;
                    return;
                }

                // Draw the item - protect against background state changes for this item
                bool bLocked = Monitor.TryEnter(TargetItem, 100);
                if (bLocked)
                {
                    try
                    {
                        TargetItem.OnBeforeDraw();
                        TargetItem.PaintItem(g, f, Bounds);
                    }
                    finally
                    {
                        Monitor.Exit(TargetItem);
                    }
                }
                else
                    g.DrawRectangle(Pens.LightGray, Bounds);
            }
            catch (Exception ex)
            {
                Obvivia.Interfaces.MediaExchange.MediaErrorLog.Log(ex);
            }
        }

        // Redraw the control and force the items to reload their images
        public void Redraw()
        {
            Redraw(false);
        }

        /// <summary>
        /// PurgeImages releases every cached image, so items reload at their new size on the next
        /// paint.
        /// </summary>
        public void Redraw(bool PurgeImages)
        {
            if (PurgeImages)
            {
                foreach (DisplayListItem itm in lstItems)
                    itm.ReleaseImage();
            }

            // Obsolete all pending background updates
            PurgeBackgroundQueue();

            // Force a postpone on background processing
            dtPostponeBackground = DateTime.Now.AddMilliseconds(timerRedraw.Interval * 2);
            this.Invalidate();
        }

        /// <summary>
        /// Callable from any thread. It is inflated by 8 pixels to cover selection borders drawn
        /// slightly outside the cell.
        /// </summary>
        internal void Redraw(Rectangle rc)
        {
            rc.Inflate(8, 8);

            // Off the UI thread, the rectangle is stored for timerRedraw_Tick instead of being
            // invalidated directly.
            if (this.InvokeRequired)
            {
                lock (lstBackgroundRedraw)
                    lstBackgroundRedraw.Add(rc);
            }
            else
                this.Invalidate(rc);
        }

        private void vScroll_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                // Take the new location
                nFirst = e.NewValue;

                // Force redraw
                this.Invalidate();

                // Grab the focus
                this.Focus();
            }
            catch (Exception ex)
            {
                Obvivia.Interfaces.MediaExchange.MediaErrorLog.Show(ex);
            }
        }

        private void hScroll_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                // Take the new location
                nFirst = e.NewValue;

                // Force redraw
                this.Invalidate();

                // Grab the focus
                this.Focus();
            }
            catch (Exception ex)
            {
                Obvivia.Interfaces.MediaExchange.MediaErrorLog.Show(ex);
            }
        }

        /// <summary>
        /// Flushes queued invalidations on the UI thread. Runs at the timer's default interval.
        /// </summary>
        private void timerRedraw_Tick(object sender, EventArgs e)
        {
            try
            {
                lock (lstBackgroundRedraw)
                {
                    // dtLastRedrawRequest is never set to anything but MinValue, so this
                    // difference is negative and the partial-invalidate branch runs.
                    TimeSpan ts = dtLastRedrawRequest.Subtract(dtLastPaint);
                    if (ts.TotalSeconds > 3)
                        Redraw();
                    else
                    {
                        // A copy is iterated while the lock is held, so background threads adding
                        // rectangles wait rather than change the list mid-loop.
                        foreach (Rectangle rc in lstBackgroundRedraw.ToArray())
                            this.Invalidate(rc);
                    }

                    lstBackgroundRedraw.Clear();
                }
            }
            catch (Exception ex)
            {
                Obvivia.Interfaces.MediaExchange.MediaErrorLog.Log(ex);
            }
            finally
            {
                // Reset even when invalidation throws.
                dtLastRedrawRequest = DateTime.MinValue;
            }
        }

        // Request the item to schedule background loading
        internal void RequestBackgroundProcessing(DisplayListItem TargetItem)
        {
            BackgroundEnqueue(TargetItem);

            // Tell background thread that there is work
            evtBackground.Set();

            // If the background thread is not active, start here on the ITEM's background task
            if (!bBackgroundActive)
            {
                bBackgroundActive = true;

                ThreadStart ts = new ThreadStart(ThreadBackground);
                objBackgroundThread = new Thread(ts);
                // STA is used because image and COM-based work on this thread may need a
                // single-threaded apartment.
                objBackgroundThread.SetApartmentState(ApartmentState.STA);
                objBackgroundThread.Priority = ThreadPriority.Normal;
                objBackgroundThread.Name = "Item Display Background";
                objBackgroundThread.Start();
            }
        }

        private Thread objBackgroundThread = null;
        private AutoResetEvent evtBackground = null;
        private bool bBackgroundActive = false;

        /// <summary>
        /// Worker loop. It drains the queue, waits up to one second for more, then exits when idle.
        /// A later request starts a new thread.
        /// </summary>
        private void ThreadBackground()
        {
            try
            {
                while (bBackgroundActive && objBackgroundThread == Thread.CurrentThread)
                {
                    // Clear out background processing where possible
                    while (queBackground.Count > 0)
                    {
                        DateTime dtNow = DateTime.Now;

                        // Postpone if necessary (this is for the redraw condition that fixes the background file lock)
                        if (DateTime.Now < dtPostponeBackground)
                        {
                            double dmSleep = dtPostponeBackground.Subtract(dtNow).TotalMilliseconds;
                            // Sleeps only for the remaining postpone time, then rechecks the
                            // queue, which a paint may have purged in the meantime.
                            Thread.Sleep((int)dmSleep);
                        }
                        else
                        {
                            // Grab the item
                            DisplayListItem itm = BackgroundDequeue();

                            // Process it; a paint may have purged the queue since the count check
                            if (itm != null && !ProcessItem(itm))
                                BackgroundEnqueue(itm);
                        }
                    }

                    // Wait for background processing requests
                    evtBackground.WaitOne(1000, false);

                    // End the background process
                    if (queBackground.Count == 0)
                        break;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is ThreadAbortException))
                    Obvivia.Interfaces.MediaExchange.MediaErrorLog.Log(ex);
            }
            finally
            {
                // Clears the flag and thread on any exit so the next request starts a fresh
                // thread, unless a newer worker has already taken over.
                if (this.objBackgroundThread == Thread.CurrentThread)
                {
                    PurgeBackgroundQueue();

                    this.objBackgroundThread = null;
                    this.bBackgroundActive = false;
                }
            }
        }

        private void BackgroundEnqueue(DisplayListItem Target)
        {
            lock (queBackground)
                queBackground.Enqueue(Target);
        }

        private DisplayListItem BackgroundDequeue()
        {
            lock (queBackground)
                return queBackground.Count > 0 ? queBackground.Dequeue() : null;
        }

        private void PurgeBackgroundQueue()
        {
            lock (queBackground)
                queBackground.Clear();
        }

        // Returns true if the item was processed
        private bool ProcessItem(DisplayListItem TargetItem)
        {
            try
            {
                lock (TargetItem)
                    return TargetItem.BackgroundProcess();
            }
            catch (Exception ex)
            {
                Obvivia.Interfaces.MediaExchange.MediaErrorLog.Log(ex);
                return true;
            }
        }

        // Adds a new item to the list
        public void AddItem(DisplayListItem Target)
        {
            AddItem(Target, false);
        }

        /// <summary>
        /// Duplicates are ignored. The item takes this control as its host before being listed, so
        /// its first paint can request loading.
        /// </summary>
        public void AddItem(DisplayListItem Target, bool Select)
        {
            if (lstItems.Contains(Target))
                return;

            Target.CurrentHost = this;
            lstItems.Add(Target);

            if (Select)
            {
                // Goes through the normal click rules, so modifier keys held at the time affect
                // the result.
                AddSelected(Target);
                SignalItemSelected();
            }

            this.Invalidate();
        }

        // Protect against dispose then paint
        public void ClearItems()
        {
            PurgeBackgroundQueue();

            foreach (DisplayListItem itm in lstItems)
                itm.Dispose();

            lstItems.Clear();

            // Clearing the flag and signalling the event lets a running worker leave its wait and
            // exit.
            bBackgroundActive = false;
            PurgeBackgroundQueue();
            evtBackground.Set();

            // Scrolls back to the start for the next set of items.
            nFirst = 0;

            this.Invalidate();
        }

        // Array of all items
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DisplayListItem[] AllItems
        {
            // A snapshot copy, so callers can iterate while items change.
            get { return lstItems.ToArray(); }
        }

        public event EventHandler SelectionChanged;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DisplayListItem[] SelectedItems
        {
            get
            {
                List<DisplayListItem> lstSel = new List<DisplayListItem>();

                foreach (DisplayListItem itm in lstItems)
                {
                    if (itm.Selected)
                        lstSel.Add(itm);
                }

                return lstSel.ToArray();
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DisplayListItem SelectedItem
        {
            get
            {
                foreach (DisplayListItem itm in lstItems)
                {
                    if (itm.Selected)
                        return itm;
                }

                return null;
            }
            // Selects only the given value. null or an item not in the list clears everything. The
            // event fires even when nothing changed.
            set
            {
                foreach (DisplayListItem itm in lstItems)
                    itm.Selected = (itm == value);

                SignalItemSelected();
            }
        }

        public SelectMode SelectionMode
        {
            get { return nSelectMode; }
            // Changing the mode always clears the selection, so no selection left over from the
            // old mode survives.
            set
            {
                if (nSelectMode == value)
                    return;

                nSelectMode = value;
                ClearSelection();
            }
        }

        public void ClearSelection()
        {
            foreach (DisplayListItem itm in lstItems)
                itm.Selected = false;
        }

        public bool IsVerticalScroll
        {
            get { return bVerticalScroll; }
            set
            {
                if (bVerticalScroll == value)
                    return;

                bVerticalScroll = value;
                vScroll.Visible = bVerticalScroll;
                hScroll.Visible = !bVerticalScroll;

                this.Invalidate();
            }
        }

        public int IconPadding
        {
            get { return nPadding; }
            set
            {
                if (nPadding == value)
                    return;

                nPadding = value;
                this.Invalidate();
            }
        }

        public int IconMargin
        {
            get { return nMargin; }
            set
            {
                if (nMargin == value)
                    return;

                nMargin = value;
                this.Invalidate();
            }
        }

        public int IconSize
        {
            get { return nItemSize; }
            set
            {
                // Kept between 40 and 320 pixels. A size change releases images because they were
                // loaded for the old cell size.
                if (value < 40)
                    value = 40;
                if (value > 320)
                    value = 320;

                if (value == nItemSize)
                    return;

                nItemSize = value;
                Redraw(true);
            }
        }

        public float IconAspect
        {
            get { return nItemAspect; }
            set
            {
                // Kept between 0.1 and 10 so cell height never becomes zero or huge. Images are
                // kept because they are refit when drawn.
                if (value < 0.1f)
                    value = 0.1f;
                if (value > 10)
                    value = 10;

                if (value == nItemAspect)
                    return;

                nItemAspect = value;
                this.Invalidate();
            }
        }

        #region Component Designer generated code

        // Initializes the control.
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.vScroll = new VScrollBar();
            this.timerRedraw = new System.Windows.Forms.Timer(this.components);
            this.hScroll = new HScrollBar();
            this.SuspendLayout();
            // 
            // vScroll
            // 
            this.vScroll.Dock = DockStyle.Right;
            this.vScroll.Location = new System.Drawing.Point(132, 0);
            this.vScroll.Name = "vScroll";
            this.vScroll.Size = new System.Drawing.Size(18, 150);
            this.vScroll.TabIndex = 0;
            this.vScroll.Scroll += new ScrollEventHandler(this.vScroll_Scroll);
            // 
            // timerRedraw
            // 
            this.timerRedraw.Enabled = true;
            this.timerRedraw.Tick += new System.EventHandler(this.timerRedraw_Tick);
            // 
            // hScroll
            // 
            this.hScroll.Dock = DockStyle.Bottom;
            this.hScroll.Location = new System.Drawing.Point(0, 132);
            this.hScroll.Name = "hScroll";
            this.hScroll.Size = new System.Drawing.Size(132, 18);
            this.hScroll.TabIndex = 1;
            this.hScroll.Scroll += new ScrollEventHandler(this.hScroll_Scroll);
            // 
            // DisplayList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.hScroll);
            this.Controls.Add(this.vScroll);
            this.Name = "DisplayList";
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // Releases the item images and lets a running worker exit.
            if (disposing)
                ClearItems();
            base.Dispose(disposing);
        }
        #endregion
    }

    // Defines a single item to be shown in the display list control.  Derived items customise
    // the image loading and drawing.
    internal class DisplayListItem : IDisposable
    {
        // The host display control
        protected DisplayList objHost = null;
        /// <summary>
        /// Guards swaps of objImage. It is separate from the item-level monitor the host takes
        /// during paint and processing.
        /// </summary>
        protected object objLock = new Object();

        // Size request for background loading
        protected Size szRequest = Size.Empty;

        protected Image objImage = null;

        // Margin between item visibility and edge of item
        protected int nMargin = 4;

        /// <summary>
        /// The bounds from the last layout pass. Empty means never laid out, so Redraw does
        /// nothing.
        /// </summary>
        internal Rectangle LastDraw = Rectangle.Empty;
        protected bool bSelected = false;

        public DisplayListItem()
        {
        }

        ~DisplayListItem()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool Disposing)
        {
            ReleaseImage();
        }

        // Flush loaded images
        public void ReleaseImage()
        {
            // The unlocked null check is only a shortcut. The finally block always leaves objImage
            // null, even if Dispose throws.
            if (objImage == null)
                return;

            try
            {
                lock (objLock)
                {
                    objImage.Dispose();
                    objImage = null;
                }
            }
            catch
            {
            }
            finally
            {
                objImage = null;
            }
        }

        // Reference to the host list control
        internal DisplayList CurrentHost
        {
            get { return objHost; }
            set { objHost = value; }
        }

        // Find spot in display & invalidate
        internal void Redraw()
        {
            if (objHost == null)
                return;

            // Only the item's own area is repainted, through the host's thread-aware Redraw.
            if (!LastDraw.IsEmpty)
                objHost.Redraw(LastDraw);
        }

        // Returns true if the point is inside this item
        internal bool HitTest(int X, int Y)
        {
            return this.LastDraw.Contains(X, Y);
        }

        public bool Selected
        {
            get { return bSelected; }
            set 
            {
                if (bSelected == value)
                    return;

                // Triggers a repaint of just this cell.
                bSelected = value;
                Redraw();
            }
        }

        // Performs the background processing and signals a redraw
        // Returns true if the background processing is permanently complete, false to repeat it later
        public bool BackgroundProcess()
        {
            try
            {
                // Any existing image is dropped first, so this always reloads at the current
                // szRequest.
                ReleaseImage();

                // Try to grab the image
                if (objImage == null)
                {
                    Image img = GetImage(szRequest);
                    // The new image is assigned under the lock so PaintItem never sees a
                    // half-swapped reference.
                    lock (objLock)
                        objImage = img;
                }

                // Ask host to redraw
                Redraw();
                return true;
            }
            catch (Exception ex)
            {
                // Being done is better than repeating
                Obvivia.Interfaces.MediaExchange.MediaErrorLog.Log(ex);
                return true;
            }
        }

        // Obtains an image to display
        public virtual Image GetImage(Size RequestedSize)
        {
            // Default image is a blank white bitmap of the requested size. The requested size must
            // be positive.
            Bitmap bmp = new Bitmap(RequestedSize.Width, RequestedSize.Height);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(Color.White);

            return bmp;
        }

        // Returns true if the background processing thread is being used any way at all
        public virtual bool BackgroundProcessingRequired
        {
            // When false, PaintItem never queues the item, and images must come from OnBeforeDraw.
            get { return true; }
        }

        // Intercept point to gracelessly handle a background item image retrieval and cleanup
        public virtual void OnBeforeDraw()
        {
        }

        /// <summary>
        /// Fits the image inside the cell while keeping its proportions, and records Bounds as
        /// LastDraw.
        /// </summary>
        public virtual void PaintItem(Graphics g, Font f, Rectangle Bounds)
        {
            if (objHost == null)
                return;

            LastDraw = Bounds;

            // Pick the colors to use
            Pen pen;
            Brush brs;
            if (Selected)
            {
                pen = Pens.Gray;
                brs = Brushes.LightGray;
            }
            else
            {
                pen = Pens.LightGray;
                brs = Brushes.White;
            }

            // Test for image that can be drawn
            Rectangle rcDraw = Bounds;
            rcDraw.Inflate(-nMargin, -nMargin);

            // Make sure we have an image
            if (objImage != null)
            {
                // Test for scale required on image
                float fltImgAspect = (float)objImage.Width / (float)objImage.Height;
                float fltRcAspect = (float)rcDraw.Width / (float)rcDraw.Height;

                // Limit height while preserving the scale factor
                if (fltImgAspect > fltRcAspect)
                {
                    int nDraw = (int)((float)rcDraw.Width / fltImgAspect);
                    rcDraw.Y += (rcDraw.Height - nDraw) / 2;
                    rcDraw.Height = nDraw;
                }

                // Limit width while preserving the scale factor
                else
                {
                    int nDraw = (int)((float)rcDraw.Height * fltImgAspect);
                    rcDraw.X += (rcDraw.Width - nDraw) / 2;
                    rcDraw.Width = nDraw;
                }

                // Replace original bounds with custom one for image
                Bounds = Rectangle.Inflate(rcDraw, nMargin, nMargin);

                // Fill background
                g.FillRectangle(brs, Bounds);

                // Draw the image
                g.DrawImage(objImage, rcDraw);
            }
            
            // Request background processing
            else if (BackgroundProcessingRequired)
            {
                // Fill background
                g.FillRectangle(brs, Bounds);

                // Ask host to add item
                szRequest = Bounds.Size;
                objHost.RequestBackgroundProcessing(this);
            }
            
            // Shrunk by one pixel because DrawRectangle covers width+1 by height+1 pixels.
            Bounds.Width -= 1;
            Bounds.Height -= 1;
            g.DrawRectangle(pen, Bounds);
        }

        protected void DrawRoundedSelection(Graphics g, RectangleF Bounds, float Rounding, Color FillColor, 
            Color BorderColor, float Sigma)
        {
            // Capture state
            GraphicsState gs = g.Save();

            try
            {
                // Aliasing our lives
                g.SmoothingMode = SmoothingMode.AntiAlias;

                // Format shape
                using (GraphicsPath pth = DrawSupport.RoundedRectangle(Bounds, Rounding))
                {
                    // Fill the shape
                    if (FillColor.A > 8)
                    {
                        using (LinearGradientBrush brs = new LinearGradientBrush(Bounds, FillColor, Color.White, LinearGradientMode.Vertical))
                        {
                            brs.SetSigmaBellShape(Sigma);
                            g.FillPath(brs, pth);
                        }
                    }

                    // Draw the border
                    if (BorderColor.A > 8)
                    {
                        using (Pen p = new Pen(BorderColor))
                            g.DrawPath(p, pth);
                    }
                }
            }

            // Restore state
            finally
            {
                g.Restore(gs);
            }
        }
    }

    // This extends the display list item with internal caching support.
    // This is for simple image URLs.  To be extended further for multiple requests.
    internal class URLListItem : DisplayListItem
    {
        protected string sURL;
        private InternetCache cache;

        private InternetCache.CacheEntry entry = null;

        public URLListItem(string URL, InternetCache Cache)
        {
            sURL = URL;
            cache = Cache;
        }

        /// <summary>
        /// URL is resolved lazily through GetURL on first draw.
        /// </summary>
        public URLListItem(InternetCache Cache)
        {
            sURL = string.Empty;
            cache = Cache;
        }

        protected virtual string GetURL()
        {
            return string.Empty;
        }

        protected override void Dispose(bool Disposing)
        {
            base.Dispose(Disposing);

            if (entry != null)
            {
                // Unhooks from the cache entry so it does not keep calling back into a disposed
                // item.
                entry.Complete -= HandleComplete;
                entry = null;
            }
        }

        public override bool BackgroundProcessingRequired
        {
            // Never queued for the worker thread. Loading is driven by the cache entry instead.
            get { return false; }
        }

        /// <summary>
        /// Runs under the item lock just before painting. It creates the cache entry once and
        /// decodes the data when available.
        /// </summary>
        public override void OnBeforeDraw()
        {
            // If image is already available, leave it alone.
            if (objImage != null)
                return;

            // No entry yet, time to load it
            if (entry == null)
            {
                // Try to find a URL if the original was empty
                if (string.IsNullOrEmpty(sURL))
                    sURL = GetURL();

                // No URL specified - present blank
                if (string.IsNullOrEmpty(sURL))
                {
                    // Colored to force sizing - size doesn't matter though
                    this.objImage = BitmapSupport.CreateColored(Color.White, 160, 160);
                    return;
                }

                // Grab entry
                entry = cache.Find(sURL);
                // Hooked only once, because entry stays non-null until Dispose.
                entry.Complete += new EventHandler(HandleComplete);
            }

            // If available, show the contents
            if (entry.IsAvailable)
            {
                // Polled on each paint until the data is ready. Until then the cell draws with no
                // image.
                // The stream stays open for the image's lifetime, as GDI+ requires.
                objImage = Image.FromStream(new System.IO.MemoryStream(entry.GetData()));
            }
        }

        private void HandleComplete(object sender, EventArgs e)
        {
            // May be raised off the UI thread. Redraw(Rectangle) handles marshalling.
            if (CurrentHost != null)
                CurrentHost.Redraw(LastDraw);
        }
    }
}
