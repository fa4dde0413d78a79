/*
 * Tools.TrimFile cuts a record file down to its newest whole records. Graph draws PerfData's
 * sequences into an area cache: a very wide virtual area whose right edge holds the newest
 * reading. The drawing includes night shading, time marks, a limit line and one polyline per
 * sequence. Drawing walks the baseline backwards from the newest visible reading, moving ItemWidth
 * pixels left and MergeRatio readings back per point. It holds DrawSyncRoot throughout so readings
 * are not appended mid-draw. When AccessDeniedReading is set, a frame with a message replaces the
 * whole picture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using VisualData.GraphData;
using SydaRel.API.Forms;
using System.IO;

namespace VisualData {
    public static class Tools {
        // write the trimmed copy beside the file as .trim, original is kept
        public static bool TrimFile(string fileName, int leaveMbCount) {
            // This overload takes megabytes, converts them to kilobytes and keeps the source,
            // leaving the trimmed copy in a .trim file beside it.
            return TrimFile(fileName, leaveMbCount * 1024, false);
        }

        // leave at most leaveKbCount (to save space), replaces source file, original is removed
        public static bool TrimFile(string fileName, int leaveKbCount, bool ReplaceSource) {
            long maxFileSize = leaveKbCount * 1024;
            using (FileStream reader = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                // Returns false when the file already fits within the limit, allowing one record
                // of slack.
                if (reader.Length <= maxFileSize - ServerPerformance.PerfItem.SizeOf) return false; // dont save anything
                // The -1 keeps the result strictly below the limit: with 1 KB and a 128-byte
                // record, (1024 - 1) / 128 keeps 7 records instead of 8.
                int numRecordsToKeep = (int)((maxFileSize - 1) / ServerPerformance.PerfItem.SizeOf);
                int numBytesToKeep = numRecordsToKeep * ServerPerformance.PerfItem.SizeOf;
                // Seeks back from the end so that the kept bytes are the newest records.
                reader.Seek(-numBytesToKeep, SeekOrigin.End);
                // read last blocks into the memory
                byte[] buffer = new byte[numBytesToKeep];
                reader.Read(buffer, 0, buffer.Length);
                reader.Close();
                // save buffer to trim file
                string trimFile = fileName + ".trim";
                File.WriteAllBytes(trimFile, buffer);
                // swap trimmed file with original one
                if (ReplaceSource) {
                    string oldFileBackup = Path.ChangeExtension(fileName, "bak");
                    File.Move(fileName, oldFileBackup);
                    File.Move(trimFile, fileName);
                    File.Delete(oldFileBackup);
                }
                return true;
            }
        }
    }

    public class Graph : AreaCacheControl {
        public List<Sequence> Sequences = new List<Sequence>();
        /// <summary>
        /// Indexes into Sequences that are skipped when drawing.
        /// </summary>
        public List<int> SequencesBlock = new List<int>();
        public BaseLine BaseLine;
        public bool DrawBottomLine;
        public float MaxValue = 1;
        /// <summary>
        /// The grey limit line is drawn at MaxCustomValue / MaxValue of the plot height, 0.8 by
        /// default.
        /// </summary>
        public float MaxCustomValue = 0.8f;
        /// <summary>
        /// Number of consecutive readings averaged into one drawn point.
        /// </summary>
        public int MergeRatio = 1;
        /// <summary>
        /// Horizontal pixels between drawn points; pts is sized from it in ApplyControlParameters.
        /// </summary>
        public int ItemWidth = 5;
        /// <summary>
        /// Minutes after the last reading beyond which the background turns darker grey; 0 turns
        /// this off.
        /// </summary>
        public int MarkGraphOutOfDate = 30;
        /// <summary>
        /// Minutes between neighbouring readings above which a red vertical line marks a gap.
        /// </summary>
        public int MarkGaps = 1;
        public bool AccessDeniedReading;
        private Point[] pts, ptsMax;
        private Point[] pts2;
        private int pts2CurCnt = -1;
        /// <summary>
        /// Set by PerfData.AssignGraph to the data's SyncRoot and locked around every redraw.
        /// </summary>
        public object DrawSyncRoot;

        protected override bool IsDrawAreaCacheTranslated() {
            // AreaCache is drawn with translation included
            return true;
        }
        
        /// <summary>
        /// Draws the frame and legend strip, then returns early if there are no readings. Otherwise
        /// it shades nights, draws the limit line and time marks, and finally draws the sequences
        /// from newest to oldest. The whole redraw runs under DrawSyncRoot.
        /// </summary>
        protected override void DrawAreaCache(Graphics g, Rectangle clip) {
            lock (DrawSyncRoot)
                if (AccessDeniedReading) {
                    Color _backColor = Color.FromArgb(212, 208, 200);
                    g.Clear(_backColor);
                    int _legendh = 20; // legend height
                    // _y0 is the top of the 20-pixel legend strip along the bottom of the area.
                    int _y0 = Area.Y - _legendh - 1;
                    g.DrawLine(penLegend, 0, 0, Area.X, 0);
                    g.DrawLine(penLegend, Area.X - 2, 0, Area.X - 2, Area.Y);
                    // draw legend frame
                    g.DrawLine(penLegend, 0, _y0 + 2, Area.X, _y0 + 2);
                    if (DrawBottomLine) g.DrawLine(penLegend, 0, Area.Y - 1, Area.X, Area.Y - 1);
                    g.DrawString("Access Denied.", Font, brushLegend, View.X + 4, View.Y + 4);
                }
                else  // normal redraw
                {
                    // The redraw runs at lowest thread priority; the finally block restores the
                    // old priority, including on the early return.
                    ThreadPriority old = System.Threading.Thread.CurrentThread.Priority;
                    System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Lowest;
                    try {
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                        // minutes since the last data point
                        double minutesFromLast = 0;
                        if (BaseLine.BaseObjects.Count > 0) {
                            DateTime lastDT = BaseLine.BaseObjects[BaseLine.BaseObjects.Count - 1];
                            minutesFromLast = Math.Abs((DateTime.Now - lastDT).TotalMinutes);
                        }
                        Color _backColor = Color.FromArgb(212, 208, 200);
                        // For example, with the default of 30, a last reading taken 45 minutes ago
                        // switches the background to (170, 170, 170).
                        if (MarkGraphOutOfDate > 0 && minutesFromLast > MarkGraphOutOfDate)
                            _backColor = Color.FromArgb(170, 170, 170);
                        g.Clear(_backColor);

                        int _legendh = 20; // legend height
                        int _y0 = Area.Y - _legendh - 1;
                        int _scale = _y0 + 1; float _scalef = _y0;
                        g.DrawLine(penLegend, 0, 0, Area.X, 0);
                        g.DrawLine(penLegend, Area.X - 2, 0, Area.X - 2, Area.Y);
                        // draw legend frame
                        g.DrawLine(penLegend, 0, _y0 + 2, Area.X, _y0 + 2);
                        if (DrawBottomLine) g.DrawLine(penLegend, 0, Area.Y - 1, Area.X, Area.Y - 1); // draw bottom frame separately
                        // Later steps index BaseObjects, so an empty baseline draws only the
                        // frame.
                        if (BaseLine.BaseObjects.Count == 0) return;
                        int _timelineStep = 80, _timelineStepRemain = 0; // we want to display about _timelineStep px per timeline step, reset first
                        int curDrawX = Area.X - 3;
                        int skipItems = BaseLine.BaseObjects.Count - 1;
                        // Hidden width is the part of Area to the right of View.X plus twice the
                        // client width. The newest readings that would fall there are skipped. For
                        // example, Area.X 100000, View.X 0 and a client width of 500 give 99000,
                        // so drawing starts at x 997 and skips 19800 * MergeRatio readings,
                        // clamped to start no lower than index 1.
                        int headerUnvisibleWidth = Math.Max(0, Area.X - (View.X + RealClientSize.X * 2));
                        // skip data that is not visible at the begginning
                        if (headerUnvisibleWidth > 0) {
                            curDrawX = Area.X - 3 - headerUnvisibleWidth;
                            skipItems = BaseLine.BaseObjects.Count - 1 - MergeRatio * headerUnvisibleWidth / ItemWidth;
                            if (skipItems < 1) skipItems = 1;
                        }
                        // draw night backround
                        int lastNightWrote = curDrawX + 1;
                        // Hours 0 to 8 count as night (-1) and all other hours as day (1).
                        int checkNightModeValue = BaseLine.BaseObjects[skipItems].Hour >= 0 && BaseLine.BaseObjects[skipItems].Hour <= 8 ? -1 : 1; // we know nights have grater value
                        int rDrawX = curDrawX, rTempItems = skipItems;
                        // Walks left, back in time. Each time the day/night state changes, the x
                        // position is remembered. When the walk enters a day reading, the night
                        // span just crossed is filled, stopping above the legend.
                        while (true) {
                            DateTime dt = BaseLine.BaseObjects[rTempItems];
                            rTempItems -= MergeRatio;
                            rDrawX -= ItemWidth;
                            bool isEnded = false;
                            if (rDrawX < 0 || rTempItems < 0) isEnded = true;
                            // Stops once the walk passes the left edge of the cached region.
                            if (rDrawX < View.X - areaCache.Width) isEnded = true;
                            int isNight = dt.Hour >= 0 && dt.Hour <= 8 ? -1 : 1;
                            if (checkNightModeValue != isNight) {
                                if (lastNightWrote != Int32.MinValue) { if (isNight == 1) g.FillRectangle(brushNight, rDrawX, 1, lastNightWrote - rDrawX, _y0 + 1); } // wiper from last saved point that is not night, clip not to wipe legend
                                checkNightModeValue = isNight;
                                lastNightWrote = rDrawX;
                            }
                            if (isEnded) break;
                        }
                        // draw user limit boundary
                        int customBoundaryY = Area.Y - (int)Math.Round(MaxCustomValue / MaxValue * _scalef) - _legendh;
                        g.DrawLine(penLegendLight, 0, customBoundaryY, Area.X, customBoundaryY);
                        // draw timelines
                        rDrawX = curDrawX; rTempItems = skipItems;
                        while (true) {
                            DateTime dt = BaseLine.BaseObjects[rTempItems];
                            rTempItems -= MergeRatio;
                            rDrawX -= ItemWidth;
                            // A mark is drawn once more than 80 pixels have accumulated; with
                            // ItemWidth 5 that is every 17 steps, or 85 pixels.
                            _timelineStepRemain += ItemWidth; // see remainder
                            if (_timelineStepRemain > _timelineStep) { // draw new
                                string dts = dt.ToString("dd HH:mm");
                                g.DrawLine(penLegend, rDrawX, 0, rDrawX, Area.Y);
                                // draw text, use backround
                                g.DrawString(dts, Font, brushLegend, rDrawX + 3, Area.Y - _legendh + 3);
                                _timelineStepRemain = 0;
                            }
                            if (rDrawX < 0) break; // stop at the left boundary
                            if (rDrawX < View.X - areaCache.Width) break; // stop at the left boundary (double precision)
                            if (rTempItems < 0) break; // stop if nothing left
                        }

                        // draw sequences
                        bool drawMax = false;
                        // With drawMax false the loop runs once with minMax 1, drawing plain
                        // lines.
                        for (int minMax = drawMax ? 0 : 1; minMax < 2; minMax++) {
                            bool checkGaps = true; // gaps are marked while drawing the first sequence only
                            // Sequences are drawn from last to first, so earlier entries end up on
                            // top; blocked indexes are skipped.
                            for (int sequenceNo = Sequences.Count - 1; sequenceNo >= 0; sequenceNo--)
                                if (!SequencesBlock.Contains(sequenceNo)) {
                                    Sequence sq = Sequences[sequenceNo];
                                    int sdrawX = curDrawX; int stempItems = skipItems;
                                    DateTime lastDt = DateTime.MinValue;
                                    bool lastDtWasGap = false;
                                    int Drawn = 0;
                                    int MergedAccumulator = 0;
                                    int _mergeCounter = 0;
                                    while (true) {
                                        // check gaps
                                        if (checkGaps) {
                                            DateTime dt = BaseLine.BaseObjects[stempItems];
                                            if (lastDt != DateTime.MinValue)
                                                if (Math.Abs((lastDt - dt).TotalMinutes) > MarkGaps) lastDtWasGap = true;
                                            lastDt = dt;
                                        }

                                        // Values are indexed by baseline position, so reading
                                        // stempItems in every sequence belongs to the same
                                        // timestamp.
                                        MergedAccumulator += sq.Values[stempItems];
                                        _mergeCounter++;
                                        stempItems--; // move to the point we are about draw
                                        if (_mergeCounter == MergeRatio || stempItems < 0) { // write we have this much merged
                                            // Example: MergeRatio 4 and values 100, 120, 80 and 60
                                            // give 360 / 4 = 90; a shorter group at the oldest end
                                            // is averaged over fewer readings.
                                            int avgValue = _mergeCounter == 1 ? MergedAccumulator : MergedAccumulator / _mergeCounter;
                                            // Scales 0..255 to the plot height: with Area.Y 300,
                                            // _scale is 280, so 128 maps to 140 and y = 300 - 140
                                            // - 20 = 140.
                                            int drawY = Area.Y - avgValue * _scale / 256 - _legendh;
                                            pts[Drawn] = new Point(sdrawX, drawY);
                                            Drawn++;
                                            sdrawX -= ItemWidth;
                                            if (sdrawX < 0) break; // we draw only to the Left border
                                            if (lastDtWasGap) {
                                                Pen pp = new Pen(Color.Red, 3f);
                                                try { g.DrawLine(pp, sdrawX, 0, sdrawX, Area.Y); } finally { pp.Dispose(); } // gap see
                                            }
                                            MergedAccumulator = 0;
                                            _mergeCounter = 0;
                                            lastDtWasGap = false;
                                        }
                                        if (stempItems < 0) break; // stop at the left boundary
                                        if (sdrawX < View.X - areaCache.Width) break; // stop at the left boundary (double precision)
                                    }
                                    // DrawLines needs at least two points and uses every element
                                    // of the array it receives, so the points are copied into an
                                    // array exactly Drawn long.
                                    if (Drawn > 1) {
                                        if (pts2CurCnt != Drawn) pts2 = new Point[Drawn];
                                        if (minMax == 0) {
                                            Array.Copy(ptsMax, pts2, Drawn);
                                            Brush hatchBrushHighlight = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.Percent30, sq.ItemColor, _backColor);
                                            try { g.DrawLines(new Pen(hatchBrushHighlight), pts2); } finally { hatchBrushHighlight.Dispose(); }
                                        }
                                        if (minMax == 1) {
                                            Array.Copy(pts, pts2, Drawn);
                                            // The pen is created on first use and cached on the
                                            // sequence for later redraws.
                                            if (sq.ItemColorPen == null)
                                                sq.ItemColorPen = new Pen(sq.ItemColor);
                                            g.DrawLines(sq.ItemColorPen, pts2);
                                        }
                                    }
                                    checkGaps = false;
                                }
                        }
                    } finally { System.Threading.Thread.CurrentThread.Priority = old; } // release thread priority lowering
                }
        }
        public Graph() {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the scroll bars and fixes Area at 100000 pixels wide by the client height. pts
        /// gets one slot per ItemWidth pixels, 20000 at the default, so ItemWidth must be set
        /// before this runs.
        /// </summary>
        public override void ApplyControlParameters() {
            hScrollBar1.Visible = false;
            vScrollBar1.Visible = false;
            this.Area.X = 100000; // data might be displayed only inside zoom factor
            this.Area.Y = this.RealClientSize.Y; // data might be displayed only inside zoom factor
            pts = new Point[this.Area.X / ItemWidth];
            base.ApplyControlParameters();
        }


        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // Graph
            // 
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Graph";
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Night shading uses 0.93 of the day background, giving (197, 193, 186); these pens and
        /// brushes are static and shared by every Graph.
        /// </summary>
        static private float nightDim = 0.93f;
        static private Pen penLegend = new Pen(Color.Black);
        static private Pen penLegendLight = new Pen(Color.Gray);
        static Brush brushLegend = new SolidBrush(Color.Black);
        static Brush brushNight = new SolidBrush(Color.FromArgb((int)(nightDim * 212), (int)(nightDim * 208), (int)(nightDim * 200)));
    }
}
