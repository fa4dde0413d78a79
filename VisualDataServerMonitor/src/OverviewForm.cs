/*
 * Shows one ServerTracker graph for each server picked in the ModeSelector dialog, in a flow
 * panel, and keeps their zoom, scroll position, series filters, column layout and update flags in
 * step with the toolbar. Load runs InitForm to build and start the trackers, then LoadSettings to
 * restore sliders, column count and window placement, then pushes both zoom levels to every
 * tracker. Three always-on timers do periodic work: each second they watch for window-state
 * changes, every ten seconds they refresh tracker flags and the title-bar status, and every minute
 * they scroll to the newest data, save settings and collect memory. Layout and horizontal zoom run
 * later, on their own timers' ticks, rather than inside each event. Settings live in the per-user
 * application registry key and are written only once LoadSettings has set settingsLoaded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Collections;

using SydaRel.API.Forms;
using SydaRel.API;
using SydaRel.API.CustomerFeedback;
using System.Threading;



namespace VisualDataServerMonitor
{
    public class OverviewForm : Form
    {
        /// <summary>
        /// Form-wide scroll bar added at the bottom by InitForm; its position is mapped
        /// proportionally onto each visible tracker's own graph scroll bar.
        /// </summary>
        private System.Windows.Forms.HScrollBar hScrollBar = new HScrollBar();

        private System.Windows.Forms.TrackBar trackBarVerticalZoom;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// True while at least one tracker has DoubleClickFlag set; then only flagged trackers
        /// show, at full slider height, and the column box is ignored.
        /// </summary>
        private bool ZoomMode = false;
        private System.Windows.Forms.FlowLayoutPanel panel1;
        private System.Windows.Forms.CheckBox checkBoxLockOnCurrent;
        private System.Windows.Forms.Timer timer1S;
        private System.Windows.Forms.Timer timer60S;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TrackBar trackBarHorizontalZoom;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.LinkLabel linkLabelShowColorLegend;
        private System.Windows.Forms.Timer timerUpdateZoom;
        private System.Windows.Forms.CheckBox checkBoxOffline;
        private System.Windows.Forms.CheckBox checkBoxFilterCPU;
        private System.Windows.Forms.CheckBox checkBoxFilterDisk1;
        private System.Windows.Forms.CheckBox checkBoxFilterDisk2;
        private System.Windows.Forms.CheckBox checkBoxFilterNetwork;
        private System.Windows.Forms.LinkLabel linkLabelAbout;
        private System.Windows.Forms.CheckBox checkBoxShowBorder;
        private System.Windows.Forms.Timer timerUpdateLayout;
        private System.Windows.Forms.Timer timer10S;
        private System.Windows.Forms.TextBox textBoxCols;
        /// <summary>
        /// WindowState seen at the previous one-second tick, so a change such as a restore from
        /// minimized triggers an immediate refresh.
        /// </summary>
        private System.Windows.Forms.FormWindowState lastWindowState=FormWindowState.Normal;
        /// <summary>
        /// Raised while ScrollAllToRight moves hScrollBar, so hScrollBar_ValueChanged does not
        /// treat that move as a user scroll and clear Lock On Current.
        /// </summary>
        private bool blockScrollSync=false;
        private System.Windows.Forms.LinkLabel linkLabelRefresh;
        /// <summary>
        /// Stays false until LoadSettings finishes, so events fired while controls are still being
        /// set up cannot overwrite stored values with designer defaults.
        /// </summary>
        private bool settingsLoaded = false;


        public OverviewForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Disposing components also releases the five timers, which were created inside it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the 1 s, 10 s and 60 s timers start enabled, while the zoom and layout
        /// timers start disabled until queued. Vertical zoom runs 1..80 (default 20) and horizontal
        /// zoom 1..30 (default 2). KeyPreview lets OverviewForm_KeyDown see F5 and Ctrl+R even when
        /// a child control has focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OverviewForm));
            this.panel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.trackBarVerticalZoom = new System.Windows.Forms.TrackBar();
            this.checkBoxLockOnCurrent = new System.Windows.Forms.CheckBox();
            this.timer1S = new System.Windows.Forms.Timer(this.components);
            this.timer60S = new System.Windows.Forms.Timer(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.trackBarHorizontalZoom = new System.Windows.Forms.TrackBar();
            this.label3 = new System.Windows.Forms.Label();
            this.linkLabelShowColorLegend = new System.Windows.Forms.LinkLabel();
            this.timerUpdateZoom = new System.Windows.Forms.Timer(this.components);
            this.timer10S = new System.Windows.Forms.Timer(this.components);
            this.checkBoxOffline = new System.Windows.Forms.CheckBox();
            this.checkBoxFilterCPU = new System.Windows.Forms.CheckBox();
            this.checkBoxFilterDisk1 = new System.Windows.Forms.CheckBox();
            this.checkBoxFilterDisk2 = new System.Windows.Forms.CheckBox();
            this.checkBoxFilterNetwork = new System.Windows.Forms.CheckBox();
            this.linkLabelAbout = new System.Windows.Forms.LinkLabel();
            this.checkBoxShowBorder = new System.Windows.Forms.CheckBox();
            this.timerUpdateLayout = new System.Windows.Forms.Timer(this.components);
            this.textBoxCols = new System.Windows.Forms.TextBox();
            this.linkLabelRefresh = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarVerticalZoom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarHorizontalZoom)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(973, 446);
            this.panel1.TabIndex = 0;
            // 
            // trackBarVerticalZoom
            // 
            this.trackBarVerticalZoom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBarVerticalZoom.AutoSize = false;
            this.trackBarVerticalZoom.LargeChange = 10;
            this.trackBarVerticalZoom.Location = new System.Drawing.Point(601, -1);
            this.trackBarVerticalZoom.Maximum = 80;
            this.trackBarVerticalZoom.Minimum = 1;
            this.trackBarVerticalZoom.Name = "trackBarVerticalZoom";
            this.trackBarVerticalZoom.Size = new System.Drawing.Size(101, 22);
            this.trackBarVerticalZoom.TabIndex = 3;
            this.trackBarVerticalZoom.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarVerticalZoom.Value = 20;
            this.trackBarVerticalZoom.Scroll += new System.EventHandler(this.trackBarVerticalZoom_Scroll);
            // 
            // checkBoxLockOnCurrent
            // 
            this.checkBoxLockOnCurrent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxLockOnCurrent.AutoSize = true;
            this.checkBoxLockOnCurrent.Checked = true;
            this.checkBoxLockOnCurrent.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxLockOnCurrent.Location = new System.Drawing.Point(869, 4);
            this.checkBoxLockOnCurrent.Name = "checkBoxLockOnCurrent";
            this.checkBoxLockOnCurrent.Size = new System.Drawing.Size(104, 17);
            this.checkBoxLockOnCurrent.TabIndex = 4;
            this.checkBoxLockOnCurrent.Text = "Lock On Current";
            this.checkBoxLockOnCurrent.CheckedChanged += new System.EventHandler(this.checkBoxLockOnCurrent_CheckedChanged);
            // 
            // timer1S
            // 
            this.timer1S.Enabled = true;
            this.timer1S.Interval = 1000;
            this.timer1S.Tick += new System.EventHandler(this.timer1S_Tick);
            // 
            // timer60S
            // 
            this.timer60S.Enabled = true;
            this.timer60S.Interval = 60000;
            this.timer60S.Tick += new System.EventHandler(this.timer60S_Tick);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(439, 4);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Time";
            // 
            // trackBarHorizontalZoom
            // 
            this.trackBarHorizontalZoom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBarHorizontalZoom.AutoSize = false;
            this.trackBarHorizontalZoom.LargeChange = 3;
            this.trackBarHorizontalZoom.Location = new System.Drawing.Point(475, -1);
            this.trackBarHorizontalZoom.Maximum = 30;
            this.trackBarHorizontalZoom.Minimum = 1;
            this.trackBarHorizontalZoom.Name = "trackBarHorizontalZoom";
            this.trackBarHorizontalZoom.Size = new System.Drawing.Size(80, 22);
            this.trackBarHorizontalZoom.TabIndex = 2;
            this.trackBarHorizontalZoom.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarHorizontalZoom.Value = 2;
            this.trackBarHorizontalZoom.Scroll += new System.EventHandler(this.trackBarHorizontalZoom_Scroll);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(561, 4);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(34, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Zoom";
            // 
            // linkLabelShowColorLegend
            // 
            this.linkLabelShowColorLegend.AutoSize = true;
            this.linkLabelShowColorLegend.Location = new System.Drawing.Point(12, 5);
            this.linkLabelShowColorLegend.Name = "linkLabelShowColorLegend";
            this.linkLabelShowColorLegend.Size = new System.Drawing.Size(43, 13);
            this.linkLabelShowColorLegend.TabIndex = 5;
            this.linkLabelShowColorLegend.TabStop = true;
            this.linkLabelShowColorLegend.Text = "Legend";
            this.linkLabelShowColorLegend.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelShowColorLegend_LinkClicked);
            // 
            // timerUpdateZoom
            // 
            this.timerUpdateZoom.Interval = 2000;
            this.timerUpdateZoom.Tick += new System.EventHandler(this.timerUpdateZoom_Tick);
            // 
            // timer10S
            // 
            this.timer10S.Enabled = true;
            this.timer10S.Interval = 10000;
            this.timer10S.Tick += new System.EventHandler(this.timer10S_Tick);
            // 
            // checkBoxOffline
            // 
            this.checkBoxOffline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxOffline.AutoSize = true;
            this.checkBoxOffline.Location = new System.Drawing.Point(807, 4);
            this.checkBoxOffline.Name = "checkBoxOffline";
            this.checkBoxOffline.Size = new System.Drawing.Size(56, 17);
            this.checkBoxOffline.TabIndex = 1;
            this.checkBoxOffline.Text = "Offline";
            // 
            // checkBoxFilterCPU
            // 
            this.checkBoxFilterCPU.AutoSize = true;
            this.checkBoxFilterCPU.Checked = true;
            this.checkBoxFilterCPU.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxFilterCPU.Location = new System.Drawing.Point(124, 4);
            this.checkBoxFilterCPU.Name = "checkBoxFilterCPU";
            this.checkBoxFilterCPU.Size = new System.Drawing.Size(48, 17);
            this.checkBoxFilterCPU.TabIndex = 9;
            this.checkBoxFilterCPU.Text = "CPU";
            this.checkBoxFilterCPU.UseVisualStyleBackColor = true;
            this.checkBoxFilterCPU.CheckedChanged += new System.EventHandler(this.checkBoxFilterCPU_CheckedChanged);
            // 
            // checkBoxFilterDisk1
            // 
            this.checkBoxFilterDisk1.AutoSize = true;
            this.checkBoxFilterDisk1.Checked = true;
            this.checkBoxFilterDisk1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxFilterDisk1.Location = new System.Drawing.Point(178, 4);
            this.checkBoxFilterDisk1.Name = "checkBoxFilterDisk1";
            this.checkBoxFilterDisk1.Size = new System.Drawing.Size(46, 17);
            this.checkBoxFilterDisk1.TabIndex = 10;
            this.checkBoxFilterDisk1.Text = "C/D";
            this.checkBoxFilterDisk1.UseVisualStyleBackColor = true;
            this.checkBoxFilterDisk1.CheckedChanged += new System.EventHandler(this.checkBoxFilterDisk1_CheckedChanged);
            // 
            // checkBoxFilterDisk2
            // 
            this.checkBoxFilterDisk2.AutoSize = true;
            this.checkBoxFilterDisk2.Checked = true;
            this.checkBoxFilterDisk2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxFilterDisk2.Location = new System.Drawing.Point(230, 4);
            this.checkBoxFilterDisk2.Name = "checkBoxFilterDisk2";
            this.checkBoxFilterDisk2.Size = new System.Drawing.Size(58, 17);
            this.checkBoxFilterDisk2.TabIndex = 11;
            this.checkBoxFilterDisk2.Text = "H/E/X";
            this.checkBoxFilterDisk2.UseVisualStyleBackColor = true;
            this.checkBoxFilterDisk2.CheckedChanged += new System.EventHandler(this.checkBoxFilterDisk2_CheckedChanged);
            // 
            // checkBoxFilterNetwork
            // 
            this.checkBoxFilterNetwork.AutoSize = true;
            this.checkBoxFilterNetwork.Checked = true;
            this.checkBoxFilterNetwork.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxFilterNetwork.Location = new System.Drawing.Point(294, 4);
            this.checkBoxFilterNetwork.Name = "checkBoxFilterNetwork";
            this.checkBoxFilterNetwork.Size = new System.Drawing.Size(66, 17);
            this.checkBoxFilterNetwork.TabIndex = 12;
            this.checkBoxFilterNetwork.Text = "Network";
            this.checkBoxFilterNetwork.UseVisualStyleBackColor = true;
            this.checkBoxFilterNetwork.CheckedChanged += new System.EventHandler(this.checkBoxFilterNetwork_CheckedChanged);
            // 
            // linkLabelAbout
            // 
            this.linkLabelAbout.AutoSize = true;
            this.linkLabelAbout.Location = new System.Drawing.Point(61, 5);
            this.linkLabelAbout.Name = "linkLabelAbout";
            this.linkLabelAbout.Size = new System.Drawing.Size(35, 13);
            this.linkLabelAbout.TabIndex = 13;
            this.linkLabelAbout.TabStop = true;
            this.linkLabelAbout.Text = "About";
            this.linkLabelAbout.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelAbout_LinkClicked);
            // 
            // checkBoxShowBorder
            // 
            this.checkBoxShowBorder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxShowBorder.AutoSize = true;
            this.checkBoxShowBorder.Checked = true;
            this.checkBoxShowBorder.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxShowBorder.Location = new System.Drawing.Point(743, 4);
            this.checkBoxShowBorder.Name = "checkBoxShowBorder";
            this.checkBoxShowBorder.Size = new System.Drawing.Size(57, 17);
            this.checkBoxShowBorder.TabIndex = 14;
            this.checkBoxShowBorder.Text = "Border";
            this.checkBoxShowBorder.UseVisualStyleBackColor = true;
            this.checkBoxShowBorder.CheckedChanged += new System.EventHandler(this.checkBoxShowBorder_CheckedChanged);
            // 
            // timerUpdateLayout
            // 
            this.timerUpdateLayout.Interval = 2000;
            this.timerUpdateLayout.Tick += new System.EventHandler(this.timerUpdateLayout_Tick);
            // 
            // textBoxCols
            // 
            this.textBoxCols.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxCols.Location = new System.Drawing.Point(708, 2);
            this.textBoxCols.MaxLength = 2;
            this.textBoxCols.Name = "textBoxCols";
            this.textBoxCols.Size = new System.Drawing.Size(28, 20);
            this.textBoxCols.TabIndex = 15;
            this.textBoxCols.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBoxCols.WordWrap = false;
            this.textBoxCols.TextChanged += new System.EventHandler(this.textBoxCols_TextChanged);
            // 
            // linkLabelRefresh
            // 
            this.linkLabelRefresh.AutoSize = true;
            this.linkLabelRefresh.Location = new System.Drawing.Point(378, 5);
            this.linkLabelRefresh.Name = "linkLabelRefresh";
            this.linkLabelRefresh.Size = new System.Drawing.Size(44, 13);
            this.linkLabelRefresh.TabIndex = 16;
            this.linkLabelRefresh.TabStop = true;
            this.linkLabelRefresh.Text = "Refresh";
            this.linkLabelRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRefresh_LinkClicked);
            // 
            // OverviewForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(973, 469);
            this.Controls.Add(this.linkLabelRefresh);
            this.Controls.Add(this.textBoxCols);
            this.Controls.Add(this.checkBoxShowBorder);
            this.Controls.Add(this.linkLabelAbout);
            this.Controls.Add(this.checkBoxFilterNetwork);
            this.Controls.Add(this.checkBoxFilterDisk2);
            this.Controls.Add(this.checkBoxFilterDisk1);
            this.Controls.Add(this.checkBoxFilterCPU);
            this.Controls.Add(this.checkBoxOffline);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.trackBarHorizontalZoom);
            this.Controls.Add(this.checkBoxLockOnCurrent);
            this.Controls.Add(this.linkLabelShowColorLegend);
            this.Controls.Add(this.trackBarVerticalZoom);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(900, 503);
            this.Name = "OverviewForm";
            this.Text = "Performance Overview";
            this.StyleChanged += new System.EventHandler(this.OverviewForm_StyleChanged);
            this.Load += new System.EventHandler(this.OverviewForm_Load);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.OverviewForm_Layout);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OverviewForm_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OverviewForm_FormClosing);
            this.Resize += new System.EventHandler(this.OverviewForm_Resize);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OverviewForm_KeyDown);
            this.ResizeEnd += new System.EventHandler(this.OverviewForm_ResizeEnd);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarVerticalZoom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarHorizontalZoom)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Builds the tracker list from the modal ModeSelector; Cancel, or no checked server,
        /// closes the form before anything is added to the panel.
        /// </summary>
        private void InitForm()
        {
            ModeSelector modeSel = new ModeSelector();

            DialogResult res = modeSel.ShowDialog();
            if (res==DialogResult.Cancel)
            {
                Close();
                return;
            }

            Config.Password = modeSel.textBoxPassword.Text.Trim();

            ArrayList al = new ArrayList();
            // Progress is sized by all list items, checked or not, and advanced once per tracker
            // added.
            ModalWait mw = new ModalWait("Loading Local Data", modeSel.listView1.Items.Count);
            mw.StartProgress(false);
            try
            {
                if (modeSel.checkBoxOffline.Checked)
                {
                    // The offline choice is copied to the form's checkbox, which Periodic10S reads
                    // to stop downloads except on manual refresh.
                    this.checkBoxOffline.Checked = true;
                }
                ServerTracker st = null;
                int p = 0;
                foreach (ListViewItem lvi in modeSel.listView1.Items)
                {
                    if (lvi.Checked)
                    {
                        String url = lvi.Text;
                        st = new ServerTracker();
                        st.DataURL = url;
                        st.Height = Config.DefaultGraphHeight;
                        st.Graph.ShowControls = false;

                        // Any choice other than the "last 60" option requests a full sync; LimitKB
                        // stays 0 unless one of the two partial options sets a per-server cap.
                        st.FullSync = !modeSel.radioButtonLast60.Checked;
                        st.LimitKB = 0;
                        if (modeSel.radioButtonFullNotAll.Checked)
                        {
                            st.LimitKB = ModeSelector.PerServerKB;
                        }
                        else if (modeSel.radioButtonFullNotAllButMany.Checked)
                        {
                            st.LimitKB = ModeSelector.PerServerLinearKB;
                        }

                        // A Tag on the list item takes priority as the caption. Otherwise the text
                        // after the last '=' in the URL is used, else the host name up to its first
                        // dot.
                        if (lvi.Tag != null)
                        {
                            st.labelRight.Text = "" + lvi.Tag;
                        }
                        else
                        {
                            if (url.LastIndexOf('=') >= 0)
                            {
                                // Example: a URL ending "?name=web1" gives the caption "web1".
                                st.labelRight.Text = url.Substring(url.LastIndexOf('=') + 1);
                            }
                            else
                            {
                                st.labelRight.Text = url.Substring(url.IndexOf("://") + "://".Length).Split('.', '/', ':')[0];
                            }
                        }

                        al.Add(st);
                        p++;
                    }
                }
                if (p == 0)
                {
                    MessageBox.Show("Для начала работы нужно задать и выбрать сервера для мониторинга.");
                    Close();
                    return;
                }

                // st now holds the last tracker created, so only the bottom graph in the flow
                // draws its bottom line.
                st.Graph.GraphObject.DrawBottomLine = true;

                // Trackers go into the panel one by one, with DoEvents so the progress dialog
                // repaints between additions.
                int y = 0;
                for (int i = 0; i < al.Count; i++)
                {
                    panel1.Controls.Add(al[i] as Control);
                    mw.WaitControl.Value = y;
                    Application.DoEvents();
                    y++;
                }

                // Operation starts only after every tracker is in the panel.
                for (int i = 0; i < al.Count; i++)
                {
                    (al[i] as ServerTracker).StartOperation();
                }
            }
            finally
            {
                mw.Close();
            }

            // The bar starts at its maximum. Syncing normalizes its value by Maximum - LargeChange
            // = 2000, so 2000 maps to the right edge of every graph.
            hScrollBar.Dock = DockStyle.Bottom;
            hScrollBar.Maximum = 2500;
            hScrollBar.LargeChange=500;
            hScrollBar.Value = hScrollBar.Maximum;
            hScrollBar.ValueChanged += new EventHandler(hScrollBar_ValueChanged);
            Controls.Add(hScrollBar);
            // The panel takes the client height below its top, minus the new bar.
            panel1.Height = ClientRectangle.Height - panel1.Top - hScrollBar.Height;

            UpdateStatus();
            UpdateLayout();

            SimpleFeedback.Init("https://feedback.vendor.example/f.php?q=4", "FEEDBACK_APP_ID");
            SimpleFeedback.Startup();
            SimpleFeedback.AddEnvironmentInfo();
        }

        /// <summary>
        /// Copies the form's horizontal zoom into each tracker's own zoom slider, and turns off
        /// display updates for zoom levels above Config.AutoUpdateMaxZoom.
        /// </summary>
        private void UpdateHorizontalZoom()
        {
            foreach (Control c in panel1.Controls)
            {
                if (c is ServerTracker) 
                {
                    (c as ServerTracker).Graph.trackBarZoom.Value = trackBarHorizontalZoom.Value;
                    (c as ServerTracker).EnableDisplayUpdate = trackBarHorizontalZoom.Value <= Config.AutoUpdateMaxZoom;
                }
            }
            UpdateStatus();
            QueueUpdateLayout();
        }


        /// <summary>
        /// Height is Config.DefaultGraphHeight plus the slider value, or plus the slider maximum
        /// (80) in ZoomMode. With the default 20, every graph is DefaultGraphHeight + 20 pixels.
        /// Every panel control is resized, hidden ones too, so they keep the same height when shown
        /// again.
        /// </summary>
        private void UpdateVerticalZoom()
        {
            int h;
            if (ZoomMode)
            {
                h = trackBarVerticalZoom.Maximum + Config.DefaultGraphHeight;
            }
            else
            {
                h = trackBarVerticalZoom.Value + Config.DefaultGraphHeight;
            }
            for (int i = panel1.Controls.Count - 1; i >= 0; i--)
            {
                panel1.Controls[i].Height = h;
            }
            QueueUpdateLayout();
        }


        /// <summary>
        /// Does nothing unless Lock On Current is checked. Otherwise it scrolls each graph to its
        /// newest data and parks the shared bar at 2000, its normalized right end.
        /// </summary>
        private void ScrollAllToRight()
        {
            if (checkBoxLockOnCurrent.Checked)
            {
                foreach (Control c in panel1.Controls)
                {
                    if (c is ServerTracker)
                    {
                        (c as ServerTracker).Graph.GraphObject.ScrollToRight();
                    }
                }
                blockScrollSync = true;
                try
                {
                    hScrollBar.Value = hScrollBar.Maximum - hScrollBar.LargeChange;
                }
                finally
                {
                    blockScrollSync = false;
                }
                QueueUpdateLayout();
            }
        }

        /// <summary>
        /// If any tracker is flagged by DoubleClickFlag, only flagged trackers stay visible, with a
        /// 16-pixel margin; otherwise all are shown with no margin. Heights are recomputed and
        /// graphs scrolled right only when ZoomMode actually flips.
        /// </summary>
        private void UpdateVisibility()
        {
            bool doubleClickFlag = false;
            foreach (Control c in panel1.Controls)
            {
                // Every panel control is treated as a ServerTracker here.
                if ((c as ServerTracker).DoubleClickFlag)
                {
                    doubleClickFlag = true;
                    break;
                }
            }
            panel1.SuspendLayout();
            try
            {
                foreach (Control c in panel1.Controls)
                {
                    if (doubleClickFlag)
                    {
                        c.Margin = new Padding(16);
                        c.Visible = (c as ServerTracker).DoubleClickFlag;
                    }
                    else
                    {
                        c.Margin = new Padding(0);
                        c.Visible = true;
                    }
                }
            }
            finally
            {
                panel1.ResumeLayout();
            }
            if (ZoomMode != doubleClickFlag)
            {
                ZoomMode = doubleClickFlag;
                UpdateVerticalZoom();

                ScrollAllToRight();
            }
            else
            {
                ZoomMode = doubleClickFlag;
            }
        }

        private void UpdateStatus()
        {
            StringBuilder msg = new StringBuilder();
            if (trackBarHorizontalZoom.Value > Config.AutoUpdateMaxZoom)
            {
                msg.AppendFormat("Auto-update off. ");
            }
        }


        /// <summary>
        /// Re-lays out the panel without re-evaluating which trackers are visible.
        /// </summary>
        public void UpdateLayout()
        {
            UpdateLayout(false);
        }

        /// <summary>
        /// Skipped while minimized, or while the panel or bar has zero height, because the column
        /// count below divides by those heights. Otherwise it picks a column count and sets each
        /// tracker's width to an equal share of the panel.
        /// </summary>
        public void UpdateLayout(bool updateVisibility)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                return;
            }

            if (panel1.ClientRectangle.Height == 0)
            {
                return;
            }

            if (hScrollBar.Height == 0)
            {
                return;
            }

            if (updateVisibility)
            {
                UpdateVisibility();
            }

            // Total height of visible trackers; the automatic column count is derived from it.
            int sum = 0;
            foreach (Control c in panel1.Controls)
            {
                if (c.Visible && c is ServerTracker)
                {
                    sum += c.Height;
                }
            }

                int columns = -1;

                

                // A typed value from 2 to 10 is used as is; empty, unparsable, 0, 1 or above 10
                // falls back to automatic. The box is ignored in ZoomMode.
                if (textBoxCols.Text != "" && !ZoomMode)
                {
                    try
                    {
                        columns = int.Parse(textBoxCols.Text);
                    }
                    catch { }

                    if (columns <= 1 || columns > 10)
                    {
                        columns = -1;
                    }
                }

                if (columns == -1)
                {
                    // Example: six trackers 100 pixels tall (sum 600), panel 446 high and bar 17
                    // high give usable 429 and 600 / 429 + 1 = 2 columns. The refinement gives 446
                    // - 34 = 412 and again 2.
                    int usableHeight = panel1.ClientRectangle.Height - hScrollBar.Height;

                    columns = sum / Math.Max(1, usableHeight) + 1;

                    // kept when the scroll bars would take the whole height
                    if (panel1.ClientRectangle.Height - hScrollBar.Height * columns > 0)
                        columns = sum / (panel1.ClientRectangle.Height - hScrollBar.Height * columns) + 1;
                }

                panel1.SuspendLayout();
                try
                {
                    // Each width is the panel width divided by the columns, less the tracker's own
                    // margin: a 973-pixel panel with 2 columns and no margin gives 486.
                    foreach (Control c2 in panel1.Controls)
                    {
                        if (c2 is ServerTracker)
                        {
                            (c2 as ServerTracker).Width = panel1.ClientRectangle.Width / columns - c2.Margin.Horizontal;
                        }
                    }
                }
                finally
                {
                    panel1.ResumeLayout(true);
                }
                // Re-applies the lock-on-current scroll, since resizing graphs can move their
                // scroll position.
                ScrollAllToRight();
        }

        

        /// <summary>
        /// Rebuilds each graph's list of blocked sequence indices from the four filter checkboxes.
        /// Each unchecked box adds its group: CPU 0-1, first disk box 2-3, second disk box 4-5,
        /// network 6-9. The list is rebuilt while holding the graph's DrawSyncRoot, so drawing
        /// never sees it half built, and the cache is then invalidated to force a redraw.
        /// </summary>
        private void UpdateDisplayParams()
        {
            foreach (Control c in panel1.Controls)
            {
                if (c is ServerTracker)
                {
                    ServerTracker st = c as ServerTracker;
                    lock (st.Graph.GraphObject.DrawSyncRoot)
                    {
                        st.Graph.GraphObject.SequencesBlock.Clear();
                        if (!checkBoxFilterCPU.Checked)
                        {
                            st.Graph.GraphObject.SequencesBlock.Add(0);
                            st.Graph.GraphObject.SequencesBlock.Add(1);
                        }
                        if (!checkBoxFilterDisk1.Checked)
                        {
                            st.Graph.GraphObject.SequencesBlock.Add(2);
                            st.Graph.GraphObject.SequencesBlock.Add(3);
                        }
                        if (!checkBoxFilterDisk2.Checked)
                        {
                            st.Graph.GraphObject.SequencesBlock.Add(4);
                            st.Graph.GraphObject.SequencesBlock.Add(5);
                        }
                        if (!checkBoxFilterNetwork.Checked)
                        {
                            st.Graph.GraphObject.SequencesBlock.Add(6);
                            st.Graph.GraphObject.SequencesBlock.Add(7);
                            st.Graph.GraphObject.SequencesBlock.Add(8);
                            st.Graph.GraphObject.SequencesBlock.Add(9);
                        }             
                    }

                    st.Graph.GraphObject.InvalidateAreaCache(Rectangle.Empty, true);
                }
            }
        }

        /// <summary>
        /// Closes statistics on every tracker while a progress dialog shows, pumping messages ten
        /// times after each one so the dialog stays responsive during a long save.
        /// </summary>
        private void SaveAllPendingData()
        {
            ModalWait mw = new ModalWait("Saving Data", panel1.Controls.Count);
            mw.StartProgress(false);
            try
            {
                int y = 0;
                int tot = 0;
                foreach (Control c in panel1.Controls)
                {
                    if (c is ServerTracker)
                    {
                        mw.WaitControl.Value = y;

                        tot += (c as ServerTracker).CloseStatistics();

                        for (int i = 0; i < 10; i++)
                            Application.DoEvents();

                        y++;
                    }
                }
            }
            finally
            {
                mw.Close();
            }
        }


        /// <summary>
        /// Picks one of two legend texts by VisualData.Config.altMappings, inserts the network
        /// scale from NetMaxMb, and shows the text in a modal MemoDialog that is disposed after it
        /// closes.
        /// </summary>
        private void DisplayHelp()
        {
            String s;
            if (VisualData.Config.altMappings)
            {
                s = @"

Цветовая легенда графиков
=========================

красный
	процессор (max=100%)
красный (бледно)
	процессор в режиме ядра (системное)

зеленый
	трафик исходящий (max = " + VisualData.Config.NetMaxMb + @" MB/С)
синий
	трафик входящий (max = " + VisualData.Config.NetMaxMb + @" MB/С)

желтый, желтый (бледно), голубой, сиреневый:
	загрузка дисков сервера

черный
	занятость памяти сервера (в %%)

белый
	свободное место на физических дисках,
	0% = 2 Гб свободно, 100% = место кончилось

Дополнительная справка и информация
на странице проекта http://www.vendor.example/vdc1

".Trim();
            }
            else
            {
                s = @"

Цветовая легенда графиков
=========================

красный:  Процессор (max=100%)
красный (бледно):  Процессор/ядро

зеленый:  Трафик исходящий (max = " + VisualData.Config.NetMaxMb + @" MB/С)
синий:  Трафик входящий (max = " + VisualData.Config.NetMaxMb + @" MB/С)

Windows - вариант 1 (старый)
Диск D - желтый, Диск C - желтый (бледно)
Диск H - голубой, Диск E/X - сиреневый
(для старых версий серверной части H/E/X
могут быть перепутаны)

Windows - вариант 2 (новый)
Физические диски сервера сверху вниз,
желтый(бледно), желтый, голубой, сиренеый

UNIX - диски - как получится 
(запоминайте сами)

".Trim();
            }
            MemoDialog md = new MemoDialog();
            md.ContentBox.Text = s;
            md.ShowDialog();
            md.Dispose();
        }

        #region Events
        /// <summary>
        /// The order matters: InitForm must create the trackers before the restored zoom values can
        /// be pushed to them.
        /// </summary>
        private void OverviewForm_Load(object sender, EventArgs e)
        {
            InitForm();
            LoadSettings();
            UpdateHorizontalZoom();
            UpdateVerticalZoom();
        }

        private void OverviewForm_Layout(object sender, LayoutEventArgs e)
        {
            ScrollAllToRight();
            QueueUpdateLayout();
        }

        /// <summary>
        /// Settings are saved while the form and its controls still hold their final values.
        /// </summary>
        private void OverviewForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveSettings();
        }

        /// <summary>
        /// Feedback is shut down first. Pending tracker data is then saved, and only then is the
        /// shared tracker thread pool closed, after every tracker has finished.
        /// </summary>
        private void OverviewForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            SimpleFeedback.Shutdown();

            SaveAllPendingData();
            ServerTracker.ThreadPool.Close();
        }

        /// <summary>
        /// On any window-state change it runs the ten-second update at once, with a forced redraw
        /// unless the new state is minimized, so a restored window repaints without waiting for the
        /// next tick.
        /// </summary>
        void Periodic1S()
        {
            if (lastWindowState!=WindowState)
            {
                Periodic10S(WindowState!=FormWindowState.Minimized, false);
            }
            lastWindowState = WindowState;
        }

        private void timer1S_Tick(object sender, EventArgs e)
        {
            Periodic1S();
        }

        /// <summary>
        /// Recomputes each tracker's display and download flags and, except on manual refresh, the
        /// title-bar status. Display updates need the window visible, not minimized, and the zoom
        /// within AutoUpdateMaxZoom. In offline mode downloads are allowed only on manual refresh.
        /// </summary>
        void Periodic10S(bool forceRedraw,bool manualRefreshMode)
        {
            bool doAlert = false;
            bool doVisible = (WindowState != FormWindowState.Minimized) && Visible && (trackBarHorizontalZoom.Value <= Config.AutoUpdateMaxZoom);
            bool doDownload = checkBoxOffline.Checked ? manualRefreshMode : true;

            int cnt = 0;
            foreach (Control c in panel1.Controls)
            {
                if (c is ServerTracker)
                {
                    ServerTracker st = c as ServerTracker;
                    cnt++;


                    if (manualRefreshMode)
                    {
                        st.RunUpdate(true);
                    }

                    // One tracker silent longer than ServerOfflineGlobalAlertTimeOut is enough to
                    // raise the alert for the whole form.
                    if (DateTime.Now - st.LastDataReceivedTime > Config.ServerOfflineGlobalAlertTimeOut)
                    {
                        doAlert = true;
                    }

                    st.EnableDisplayUpdate = doVisible;
                    st.EnableServerUpdate = doDownload;
                    if (forceRedraw)
                    {
                        if (doVisible)
                        {
                            st.Graph.GraphObject.InvalidateAreaCache(System.Drawing.Rectangle.Empty, true);
                        }
                    }
                }
            }
            if (!manualRefreshMode)
            {
                // Example: three servers online with one silent give "ALERT - Performance Overview
                // (3 servers)"; with none silent and the window shown, "ACTIVE - ...".
                string s = string.Format("Performance Overview ({0} servers)", cnt);
                if (doDownload)
                {
                    if (doAlert)
                    {
                        // The window is flashed twice, 500 ms apart, by sleeping on the UI thread;
                        // this is skipped on Mono.
                        if (!Library.RuntimeIsMono)
                        {
                            Tools.FlashWindow(this.Handle.ToInt32(), 1);
                            System.Threading.Thread.Sleep(500);
                            Tools.FlashWindow(this.Handle.ToInt32(), 1);
                        }
                        Text = "ALERT - " + s;
                    }
                    else
                    {
                        if (doVisible)
                        {
                            Text = "ACTIVE - " + s;
                        }
                        else
                        {
                            Text = "IDLE - " + s;
                        }
                    }
                }
                else
                {
                    Text = "OFFLINE - " + s;
                }
            }
        }

        private void timer10S_Tick(object sender, EventArgs e)
        {
            Periodic10S(false, false);
        }

        /// <summary>
        /// Besides scrolling and saving, it forces a full garbage collection and then calls
        /// Win32.FlushMemory.
        /// </summary>
        void Periodic60S()
        {
            ScrollAllToRight();
            SaveSettings();

            System.GC.Collect();
            Win32.FlushMemory();

        }

        private void timer60S_Tick(object sender, EventArgs e)
        {
            Periodic60S();
        }

        /// <summary>
        /// The timer is one-shot: after applying the zoom once, it disables itself.
        /// </summary>
        void timerUpdateZoom_Tick(object sender, EventArgs e)
        {
            UpdateHorizontalZoom();
            timerUpdateZoom.Enabled = false;
        }

        /// <summary>
        /// Dragging only arms timerUpdateZoom at 1.5 s, so the per-tracker zoom is applied on its
        /// tick instead of on every scroll event.
        /// </summary>
        private void trackBarHorizontalZoom_Scroll(object sender, EventArgs e)
        {
            timerUpdateZoom.Interval = 1500;
            timerUpdateZoom.Enabled = true;
            SaveSettings();
        }

        private void trackBarVerticalZoom_Scroll(object sender, EventArgs e)
        {
            UpdateVerticalZoom();
            SaveSettings();
        }        

        /// <summary>
        /// The column count is read during layout, which UpdateVerticalZoom queues.
        /// </summary>
        private void textBoxCols_TextChanged(object sender, EventArgs e)
        {
            UpdateVerticalZoom();
            SaveSettings();
        }

        /// <summary>
        /// A user scroll turns off Lock On Current and moves each visible graph to the same
        /// fraction of its range. Example: value 1000 gives f = 0.5; a graph with Maximum 600 and
        /// LargeChange 100 gets m = 500 and value 250.
        /// </summary>
        private void hScrollBar_ValueChanged(object sender, EventArgs e)
        {
            if (blockScrollSync)
            {
                return;
            }
            checkBoxLockOnCurrent.Checked = false;
            double f = (double)hScrollBar.Value / (double)(hScrollBar.Maximum - hScrollBar.LargeChange);
            foreach (Control c in panel1.Controls)
            {
                if (c.Visible && c is ServerTracker)
                {
                    int m = (c as ServerTracker).Graph.GraphObject.hScrollBar1.Maximum - (c as ServerTracker).Graph.GraphObject.hScrollBar1.LargeChange;
                    (c as ServerTracker).Graph.GraphObject.hScrollBar1.Value = (int)(f * m);
                }
            }
        }

        private void linkLabelShowColorLegend_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DisplayHelp();
        }

        private void linkLabelAbout_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            AboutDialog a = new AboutDialog();
            a.SetInfo("VisualData Client", @"
Visual Data client application

Northwind Labs / vendor.example
John Smith

For additional information
visit http://www.vendor.example/vdc1
".Trim(), GetType().Assembly);
            a.ShowDialog();
            a.Dispose();
        }

        /// <summary>
        /// Manual refresh: every tracker runs RunUpdate(true), downloads are allowed even when
        /// offline, visible graphs redraw, and the title is left unchanged.
        /// </summary>
        private void linkLabelRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Periodic10S(true,true);
        }

        #endregion Events

        private void checkBoxFilterCPU_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDisplayParams();
        }

        private void checkBoxFilterDisk1_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDisplayParams();
        }

        private void checkBoxFilterDisk2_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDisplayParams();
        }

        private void checkBoxFilterNetwork_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDisplayParams();
        }

        /// <summary>
        /// Without a border the form is also maximized. Switching the state to Normal, nudging the
        /// width by one pixel and restoring the state forces resize events under the new border
        /// style.
        /// </summary>
        private void checkBoxShowBorder_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxShowBorder.Checked)
            {
                FormBorderStyle = FormBorderStyle.Sizable;
            }
            else
            {
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
            }
            System.Windows.Forms.FormWindowState ws = WindowState;
            WindowState = FormWindowState.Normal;
            this.Width -= 1;
            this.Width += 1;
            WindowState = ws;
            QueueUpdateLayout();
        }

        private void checkBoxLockOnCurrent_CheckedChanged(object sender, EventArgs e)
        {
            ScrollAllToRight();

            // The checkbox text turns red while the graphs are not locked to the newest data.
            this.checkBoxLockOnCurrent.ForeColor = checkBoxLockOnCurrent.Checked ? ForeColor :  Color.Red;
        }

        private void OverviewForm_Resize(object sender, EventArgs e)
        {
            QueueUpdateLayout();
        }

        private void OverviewForm_StyleChanged(object sender, EventArgs e)
        {
            QueueUpdateLayout();
            SaveSettings();
        }

        private void OverviewForm_ResizeEnd(object sender, EventArgs e)
        {
            SaveSettings();
        }

        private void timerUpdateLayout_Tick(object sender, EventArgs e)
        {
            UpdateLayout();
        }

        /// <summary>
        /// Moves layout work to the layout timer's tick, a second later, instead of running it
        /// inside the calling event. In the code shown the timer is not disabled again, so
        /// UpdateLayout keeps running on each later tick.
        /// </summary>
        public void QueueUpdateLayout()
        {
            timerUpdateLayout.Interval = 1000;
            timerUpdateLayout.Enabled = true;
        }

        /// <summary>
        /// Saves nothing before LoadSettings has run, or on Mono. Position and size are stored only
        /// when left and top are at least -4 and width and height lie between 200 and 3000, so a
        /// minimized window's off-screen coordinates are not saved.
        /// </summary>
        public void SaveSettings()
        {
            if (!settingsLoaded)
            {
                return;
            }

            if (Library.RuntimeIsMono)
            {
                return;
            }

            Application.UserAppDataRegistry.SetValue("VerticalZoom", trackBarVerticalZoom.Value);
            Application.UserAppDataRegistry.SetValue("HorizontalZoom", trackBarHorizontalZoom.Value);
            Application.UserAppDataRegistry.SetValue("Cols", textBoxCols.Text);
            if (WindowState == FormWindowState.Maximized)
            {
                Application.UserAppDataRegistry.SetValue("WindowState", "maximized");
            }
            else
            {
                Application.UserAppDataRegistry.SetValue("WindowState", "normal");
            }

            if (this.Left >= -4 && this.Top >= -4 && this.Height <= 3000 && this.Height >= 200 && this.Width <= 3000 && this.Width >= 200)
            {
                Application.UserAppDataRegistry.SetValue("Left", this.Left);
                Application.UserAppDataRegistry.SetValue("Top", this.Top);
                Application.UserAppDataRegistry.SetValue("Height", this.Height);
                Application.UserAppDataRegistry.SetValue("Width", this.Width);
            }
        }

        /// <summary>
        /// Applies each stored value that is present; position and size must pass the same bounds
        /// SaveSettings uses. Only at the end does it set settingsLoaded, so the control events it
        /// raises cannot save over values still being read.
        /// </summary>
        public void LoadSettings()
        {
            if (Library.RuntimeIsMono)
            {
                return;
            }

            object o = Application.UserAppDataRegistry.GetValue("VerticalZoom");
            if (o != null)
            {
                trackBarVerticalZoom.Value = (int)o;
            }
            o = Application.UserAppDataRegistry.GetValue("HorizontalZoom");
            if (o != null)
            {
                trackBarHorizontalZoom.Value = (int)o;
            }

            o = Application.UserAppDataRegistry.GetValue("Cols");
            if (o != null)
            {
                textBoxCols.Text = (string)o;
            }

            // The stored state is read back as text; a missing value matches neither string and
            // leaves WindowState as it is.
            if (""+Application.UserAppDataRegistry.GetValue("WindowState") == "normal")
            {
                WindowState = FormWindowState.Normal;
            }

            if ("" + Application.UserAppDataRegistry.GetValue("WindowState") == "maximized")
            {
                WindowState = FormWindowState.Maximized;
            }
            o = Application.UserAppDataRegistry.GetValue("Left");
            if (o != null && ((int)o) >= -4)
            {
                this.Left = (int)o;
            }
            o = Application.UserAppDataRegistry.GetValue("Top");
            if (o != null && ((int)o) >= -4)
            {
                this.Top = (int)o;
            }
            o = Application.UserAppDataRegistry.GetValue("Height");
            if (o != null && ((int)o) <= 3000 && ((int)o) >= 200)
            {
                this.Height = (int)o;
            }
            o = Application.UserAppDataRegistry.GetValue("Width");
            if (o != null && ((int)o) <= 3000 && ((int)o) >= 200)
            {
                this.Width = (int)o;
            }
            settingsLoaded = true;
            
        }

        /// <summary>
        /// F5 or Ctrl+R runs the same manual refresh as the Refresh link.
        /// </summary>
        private void OverviewForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5 || ( e.Control && e.KeyCode == Keys.R))
            {
                Periodic10S(true, true);
            }
        }
    }
}
