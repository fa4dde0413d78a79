/*
 * A scrollable control that shows a large virtual area (Area, in pixels) through an off-screen
 * bitmap three times the visible size in each direction. Subclasses paint into that bitmap through
 * DrawAreaCache, and Draw copies to the window the slice that matches the scroll position View.
 * ApplyControlParameters, which must run on the UI thread, sizes the scroll bars and the bitmap
 * and fills the cache. After that, scroll bar and wheel changes move View and repaint the cache
 * only when the view has moved further than one visible width or height. areaCacheLock keeps
 * bitmap painting and copying from overlapping.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace SydaRel.API.Forms
{
    public class AreaCacheControl : UserControl
    {
        public VScrollBar vScrollBar1;
        public HScrollBar hScrollBar1;
        private Container components;
        /// <summary>
        /// Optional scroll bars elsewhere that are given the same Value whenever the matching
        /// scroll bar of this control moves.
        /// </summary>
        public VScrollBar vScrollBar1Friend;
        public HScrollBar hScrollBar1Friend;

        public AreaCacheControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            vScrollBar1.VisibleChanged += new EventHandler(vScrollBar1_VisibleChanged);
            hScrollBar1.VisibleChanged += new EventHandler(hScrollBar1_VisibleChanged);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.vScrollBar1 = new VScrollBar();
            this.hScrollBar1 = new HScrollBar();
            this.SuspendLayout();
            //
            // vScrollBar1
            //
            this.vScrollBar1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Right)));
            this.vScrollBar1.LargeChange = 64;
            this.vScrollBar1.Location = new Point(248, 0);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new Size(17, 128);
            this.vScrollBar1.TabIndex = 0;
            this.vScrollBar1.ValueChanged += new EventHandler(this.vScrollBar1_ValueChanged);
            //
            // hScrollBar1
            //
            this.hScrollBar1.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
            this.hScrollBar1.LargeChange = 64;
            this.hScrollBar1.Location = new Point(0, 128);
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new Size(248, 17);
            this.hScrollBar1.TabIndex = 1;
            this.hScrollBar1.ValueChanged += new EventHandler(this.hScrollBar1_ValueChanged);
            //
            // AreaCacheControl
            //
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.vScrollBar1);
            this.Name = "AreaCacheControl";
            this.Size = new Size(264, 144);
            this.ResumeLayout(false);
        }
        #endregion

        protected Point GlobalToAreaCache(int x, int y)
        {
            return GlobalToAreaCache(new Point(x, y));
        }

        /// <summary>
        /// A global point equal to View lands at areaCacheVisible, the top-left of the middle third
        /// of the cache. For example, with View (100,40) and areaCacheVisible (201,101), global
        /// (130,50) maps to (231,111).
        /// </summary>
        protected Point GlobalToAreaCache(Point source)
        {
            return new Point(source.X + areaCacheVisible.X - View.X, source.Y + areaCacheVisible.Y - View.Y);
        }

        protected Point AreaCacheToGlobal(int x, int y)
        {
            return AreaCacheToGlobal(new Point(x, y));
        }

		protected Point AreaCacheToGlobal(Point source)
		{
			return new Point(source.X - areaCacheVisible.X + View.X, source.Y - areaCacheVisible.Y + View.Y);
		}

        protected Point VisibleToGlobal(int x, int y)
        {
            return VisibleToGlobal(new Point(x, y));
        }
        
        /// <summary>
        /// The two offsets cancel, so the result is simply source + View.
        /// </summary>
        protected Point VisibleToGlobal(Point source)
		{
            Point p = AreaCacheToGlobal(source);
            return new Point(p.X + areaCacheVisible.X, p.Y + areaCacheVisible.Y);
        }

        /// <summary>
        /// Works out to source - View. For example, with View (100,40), global (130,50) becomes
        /// visible (30,10).
        /// </summary>
        protected Point GlobalToVisible(Point source)
        {
            Point p = GlobalToAreaCache(source);
            return new Point(p.X - areaCacheVisible.X, p.Y - areaCacheVisible.Y);
        }

        /// <summary>
        /// The offset that the translated mode applies as a transform. Non-translated painters add
        /// it to global coordinates themselves.
        /// </summary>
        protected int tX
        {
            get
            {
                return areaCacheVisible.X - View.X;
            }
        }

        protected int tY
        {
            get
            {
                return areaCacheVisible.Y - View.Y;
            }
        }

        /// <summary>
        /// When true, the cache Graphics is translated before DrawAreaCache runs, so the subclass
        /// draws in global coordinates. When false, the subclass must apply tX and tY itself.
        /// </summary>
        protected virtual bool IsDrawAreaCacheTranslated()
        {
            return true;
        }

        /// <summary>
        /// The clip is given in global coordinates and is empty when the whole cache is being
        /// redrawn.
        /// </summary>
        protected virtual void DrawAreaCache(Graphics g, Rectangle clip)
        {
        }

        public virtual void ApplyControlParameters()
        {
            if (InvokeRequired)
            {
                // Resizing the bitmap and scroll bars touches the window handle, so calls from
                // other threads are refused.
                throw new ApplicationException("Thread safety check failed.");
            }
            UpdateAreaCacheProperties();
            // From this point on, OnLayout re-applies these parameters on each layout.
            initCompleted = true;
        }

        /// <summary>
        /// The clip is in global coordinates. directDraw paints the window at once through a
        /// Graphics on the handle, clipped to the area converted to visible coordinates; otherwise
        /// the control is only invalidated and OnPaint copies the cache later.
        /// </summary>
        public void InvalidateAreaCache(System.Drawing.Rectangle clip, bool directDraw)
        {
            UpdateAreaCache(clip);
            if (directDraw)
            {
                Graphics g = Graphics.FromHwnd(this.Handle);
                try
                {
                    if (!clip.IsEmpty)
                    {
                        g.SetClip(new Rectangle(GlobalToVisible(clip.Location), clip.Size));
                    }
                    this.Draw(g);
                }
                finally
                {
                    g.Dispose();
                }
            }
            else
            {
                this.Invalidate();
            }
        }

        private void UpdateAreaCache(Rectangle clip)
        {
            // Before ApplyControlParameters has created the bitmap, and while SuspendUpdates is
            // set, nothing is redrawn.
            if (areaCache != null)
            {
                if (!SuspendUpdates)
                {
                    Graphics g;
                    lock (areaCacheLock)
                    {
                        g = Graphics.FromImage(areaCache);
                        try
                        {
                            if (IsDrawAreaCacheTranslated())
                            {
                                g.TranslateTransform(areaCacheVisible.X - View.X, areaCacheVisible.Y - View.Y);
                                if (!clip.IsEmpty)
                                {
                                    g.SetClip(clip);
                                }
                            }
                            else
                            {
                                if (!clip.IsEmpty)
                                {
                                    // The clip is moved into cache coordinates while DrawAreaCache
                                    // still receives the global clip.
                                    g.SetClip(new Rectangle(clip.X + tX, clip.Y + tY, clip.Width, clip.Height));
                                }
                            }
                            DrawAreaCache(g, clip);
                            if (IsDrawAreaCacheTranslated())
                            {
                                g.ResetTransform();
                                g.ResetClip();
                            }
                        }
                        finally
                        {
                            g.Dispose();
                        }
                        // Records the View that the cache was painted for. Draw and
                        // ScrollToPositions measure scroll movement against it.
                        areaCacheView = View;
                        LastCacheInvalidation = DateTime.Now;
                    }
                }
            }
        }

        protected void ScrollToPositions()
        {
            ValidateScrollerPositions();

            View.X = hScrollBar1.Value;
            View.Y = vScrollBar1.Value;

            // The cache extends one visible width and height around the painted view, so smaller
            // shifts are served from the existing bitmap. For example, with areaCacheVisible.X at
            // 201, moving from X 0 to X 150 reuses the cache, but moving to X 250 repaints it.
            int odY = areaCacheView.Y - View.Y;
            int odX = areaCacheView.X - View.X;
            if (Math.Abs(odY) > areaCacheVisible.Y || Math.Abs(odX) > areaCacheVisible.X)
            {
                UpdateAreaCache(Rectangle.Empty);
            }

            Graphics g = Graphics.FromHwnd(this.Handle);
            try
            {
                Draw(g);
            }
            finally
            {
                g.Dispose();
            }
        }

        void vScrollBar1_ValueChanged(object sender, EventArgs e)
        {
            if (vScrollBar1Friend != null)
            {
                vScrollBar1Friend.Value = vScrollBar1.Value;
            }
            ScrollToPositions();
        }

        void hScrollBar1_ValueChanged(object sender, EventArgs e)
        {
            if (hScrollBar1Friend != null)
            {
                hScrollBar1Friend.Value = hScrollBar1.Value;
            }
            ScrollToPositions();
        }

        /// <summary>
        /// Left empty so the background is not erased before Draw, which covers the client area
        /// itself or clears it when there is no cache.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected void Draw(Graphics g)
        {
            if (SuspendUpdates)
            {
                return;
            }
            if (areaCache != null)
            {
                lock (areaCacheLock)
                {
                    int odX = areaCacheView.X - View.X;
                    int odY = areaCacheView.Y - View.Y;
                    // The source rectangle starts at areaCacheVisible plus the movement since the
                    // last cache paint. For example, with areaCacheView.X 0 and View.X 50, the
                    // copy starts at cache X 251.
                    g.DrawImage(areaCache, new Rectangle(ClientRectangle.Left, ClientRectangle.Top, areaCacheVisible.X, areaCacheVisible.Y),
                        areaCacheVisible.X - odX, areaCacheVisible.Y - odY, areaCacheVisible.X, areaCacheVisible.Y, GraphicsUnit.Pixel);
                }
            }
            else
            {
                g.Clear(BackColor);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (SuspendUpdates)
            {
                return;
            }
            Draw(e.Graphics);
            if (!vScrollBar1.Visible && !hScrollBar1.Visible)
            {
                return;
            }
            Brush fill = new SolidBrush(SystemColors.Control);
            try
            {
                // Fills the square corner between the two scroll bars with the system control
                // color.
                e.Graphics.FillRectangle(fill, this.Width - vScrollBar1.Width + 1, this.Height - hScrollBar1.Height + 1, vScrollBar1.Width, hScrollBar1.Height);
            }
            finally
            {
                fill.Dispose();
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            // The usable area leaves out any visible scroll bar. UpdateAreaCacheProperties sizes
            // everything from it.
            RealClientSize = new Point(ClientSize.Width - (vScrollBar1.Visible ? vScrollBar1.Width : 0), ClientSize.Height - (hScrollBar1.Visible ? hScrollBar1.Height : 0));
            if (initCompleted && !SuspendUpdates)
            {
                ApplyControlParameters();
                this.Invalidate();
            }
            base.OnLayout(levent);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Shift with the wheel scrolls horizontally; otherwise the wheel scrolls vertically,
            // even when the vertical bar is hidden.
            if (ModifierKeys == Keys.Shift)
            {
                if (hScrollBar1.Visible)
                {
                    int nValue = hScrollBar1.Value - e.Delta;
                    if (nValue < hScrollBar1.Minimum)
                    {
                        nValue = hScrollBar1.Minimum;
                    }
                    // Maximum - LargeChange + 1 is the highest value a user can reach with the
                    // scroll bar itself, so the wheel stops at the same end.
                    if (nValue > hScrollBar1.Maximum - hScrollBar1.LargeChange + 1)
                    {
                        nValue = hScrollBar1.Maximum - hScrollBar1.LargeChange + 1;
                    }
                    hScrollBar1.Value = nValue;
                    ScrollToPositions();
                }
            }
            else
            {
                int nValue = vScrollBar1.Value - e.Delta;
                if (nValue < vScrollBar1.Minimum)
                {
                    nValue = vScrollBar1.Minimum;
                }
                if (nValue > vScrollBar1.Maximum - vScrollBar1.LargeChange + 1)
                {
                    nValue = vScrollBar1.Maximum - vScrollBar1.LargeChange + 1;
                }
                vScrollBar1.Value = nValue;
                ScrollToPositions();
            }
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Keeps each bar between 0 and Maximum - LargeChange + 1 after Maximum or LargeChange
        /// shrink.
        /// </summary>
        private void ValidateScrollerPositions()
        {
            if (vScrollBar1.Value < 0)
            {
                vScrollBar1.Value = 0;
            }
            if (vScrollBar1.Value > vScrollBar1.Maximum - vScrollBar1.LargeChange)
            {
                vScrollBar1.Value = vScrollBar1.Maximum - vScrollBar1.LargeChange + 1;
            }
            if (hScrollBar1.Value < 0)
            {
                hScrollBar1.Value = 0;
            }
            if (hScrollBar1.Value > hScrollBar1.Maximum - hScrollBar1.LargeChange)
            {
                hScrollBar1.Value = hScrollBar1.Maximum - hScrollBar1.LargeChange + 1;
            }
        }

        protected void UpdateAreaCacheProperties()
        {
            // An empty area or a client area with no usable size leaves the scroll bars, bitmap
            // and cache unchanged.
            if (Area.Y <= 0 || Area.X <= 0)
            {
                return;
            }

            if (RealClientSize.X <= 0 || RealClientSize.Y <= 0)
            {
                return;
            }

            // One pixel wider and taller than the usable client area.
            areaCacheVisible = new Point(RealClientSize.X + 1, RealClientSize.Y + 1);

            //Maximum задаётся так потому, что LargeChange у всех один, а отображается только на одной ScrollBar'е
            //и если для одной из них задавать меньшее значение Maximum, то она будет прокручена дальше, чем нужно.
            hScrollBar1.Maximum = Area.X - 1;
            // LargeChange is the visible extent, with a floor of 16 pixels, so the thumb shows how
            // much of the area fits.
            hScrollBar1.LargeChange = Math.Max(16, areaCacheVisible.X);
            vScrollBar1.Maximum = Area.Y - 1;
            vScrollBar1.LargeChange = Math.Max(16, areaCacheVisible.Y);
            ValidateScrollerPositions();

            // Triple size gives one visible extent of margin on every side of the middle third,
            // which ScrollToPositions relies on.
            int myAreaCacheX = areaCacheVisible.X * 3;
            int myAreaCacheY = areaCacheVisible.Y * 3;
            // The bitmap is created again only when its size must change, and it is compatible
            // with the window's Graphics.
            if (areaCache == null || areaCache.Height != myAreaCacheY || areaCache.Width != myAreaCacheX)
            {
                if (areaCache != null)
                {
                    areaCache.Dispose();
                }
                Graphics g = Graphics.FromHwnd(this.Handle);
                try
                {
                    areaCache = new Bitmap(myAreaCacheX, myAreaCacheY, g);
                }
                finally
                {
                    g.Dispose();
                }
            }
            UpdateAreaCache(Rectangle.Empty);
        }

        private void vScrollBar1_VisibleChanged(object sender, EventArgs e)
        {
            // A scroll bar shown or hidden changes the usable client area, so this is reported as
            // a size change.
            this.OnSizeChanged(e);
        }

        private void hScrollBar1_VisibleChanged(object sender, EventArgs e)
        {
            this.OnSizeChanged(e);
        }

		/// <summary>
		/// Guards areaCache between cache painting and copying to the screen.
		/// </summary>
		private Object areaCacheLock = new Object();
		private Point areaCacheView = new Point(0, 0);
		private Point areaCacheVisible;	//видимая часть области кэша
		protected bool initCompleted;
		public Point View = new Point(0, 0);
		public Point Area = new Point(0, 0);
		public Point RealClientSize;
		protected Bitmap areaCache;
		/// <summary>
		/// Set to the current local time after each cache repaint.
		/// </summary>
		public DateTime LastCacheInvalidation = DateTime.MinValue;
		/// <summary>
		/// While set, cache repaints, Draw, OnPaint and the re-apply in OnLayout are all skipped.
		/// </summary>
		public bool SuspendUpdates;
        /// <summary>
        /// The bar's ValueChanged handler then scrolls the view to the right end.
        /// </summary>
        public void ScrollToRight()
        {
            hScrollBar1.Value = hScrollBar1.Maximum - hScrollBar1.LargeChange + 1;
        }

    }
}
