/*
 * Hosts a Graph that fills an inner panel, with a status label, a zoom track bar and a Live check
 * box along the bottom edge. Moving the zoom bar sets the graph's merge ratio to the square of the
 * bar's value and invalidates the whole area cache so it redraws. When ShowControls is false at
 * load, the bottom controls are hidden and the panel fills the control. Config holds process-wide
 * settings that PerfData reads when it maps readings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VisualData.GraphData;
using VisualData.ServerPerformance;

namespace VisualData {
    public class GraphBlock : UserControl {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components = null;
        public Graph GraphObject;
        private Panel panel1;
        public TrackBar trackBarZoom;
        public Label LabelStatus;
        public CheckBox CheckBoxLive;
        public bool ShowControls = true;
        public GraphBlock() {
            InitializeComponent();
            GraphObject = new Graph();
            GraphObject.Dock = DockStyle.Fill;
            this.panel1.Controls.Add(GraphObject);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent() {
            this.panel1 = new System.Windows.Forms.Panel();
            this.LabelStatus = new System.Windows.Forms.Label();
            this.trackBarZoom = new System.Windows.Forms.TrackBar();
            this.CheckBoxLive = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarZoom)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(496, 264);
            this.panel1.TabIndex = 0;
            // 
            // LabelStatus
            // 
            this.LabelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.LabelStatus.Location = new System.Drawing.Point(0, 264);
            this.LabelStatus.Name = "LabelStatus";
            this.LabelStatus.Size = new System.Drawing.Size(272, 16);
            this.LabelStatus.TabIndex = 1;
            // 
            // trackBarZoom
            // 
            this.trackBarZoom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBarZoom.AutoSize = false;
            this.trackBarZoom.Location = new System.Drawing.Point(280, 264);
            this.trackBarZoom.Maximum = 30;
            this.trackBarZoom.Minimum = 1;
            this.trackBarZoom.Name = "trackBarZoom";
            this.trackBarZoom.Size = new System.Drawing.Size(152, 16);
            this.trackBarZoom.TabIndex = 2;
            this.trackBarZoom.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarZoom.Value = 1;
            this.trackBarZoom.ValueChanged += new System.EventHandler(this.trackBarZoom_ValueChanged);
            // 
            // CheckBoxLive
            // 
            this.CheckBoxLive.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CheckBoxLive.Checked = true;
            this.CheckBoxLive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CheckBoxLive.Location = new System.Drawing.Point(440, 264);
            this.CheckBoxLive.Name = "CheckBoxLive";
            this.CheckBoxLive.Size = new System.Drawing.Size(48, 16);
            this.CheckBoxLive.TabIndex = 3;
            this.CheckBoxLive.Text = "Live";
            // 
            // GraphBlock
            // 
            this.Controls.Add(this.CheckBoxLive);
            this.Controls.Add(this.LabelStatus);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.trackBarZoom);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "GraphBlock";
            this.Size = new System.Drawing.Size(496, 280);
            this.Load += new System.EventHandler(this.GraphBlock_Load);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarZoom)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// ShowControls is read only here, so it must be set before Load fires; clearing it later
        /// leaves the controls visible.
        /// </summary>
        void GraphBlock_Load(object sender, EventArgs e) {
            if (ShowControls == false) {
                panel1.Dock = DockStyle.Fill;
                LabelStatus.Visible = false;
                CheckBoxLive.Visible = false;
                trackBarZoom.Visible = false;
            }
        }

        private void trackBarZoom_ValueChanged(object sender, EventArgs e) {
            // Squaring spreads the 1..30 range over merge ratios 1..900; for example, value 3
            // averages 9 readings into each drawn point.
            GraphObject.MergeRatio = trackBarZoom.Value * trackBarZoom.Value;
            GraphObject.InvalidateAreaCache(Rectangle.Empty, true);
        }
    }

    public static class Config {
        /// <summary>
        /// Divisor for the network mappings in PerfData: 8 means 8 * 1024 * 1024 bytes maps to the
        /// top value 255.
        /// </summary>
        public static int NetMaxMb = 8;
        public static bool altMappings = true;
    }
}
