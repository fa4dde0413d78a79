/*
 * A WinForms control that polls a server URL for performance readings, stores them in a PerfData
 * log file on disk and shows them in a graph. Load builds the local file path, moves or trims the
 * old file and creates Data. StartOperation opens the tracker. After that, the 10-second timer
 * calls RunUpdate, which queues AddReadingsThread on the shared pool. The worker downloads under
 * readingsSyncRoot and leaves its status in flags, which the 300 ms timer applies on the UI thread
 * through InvalidateData. CloseStatistics takes the same lock, marks the tracker closed and
 * flushes Data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using SydaRel.API.Forms;
using VisualData;
using VisualData.ServerPerformance;
using System.Drawing;
using SydaRel.API.Threading;

namespace VisualDataServerMonitor
{
	public class ServerTracker : UserControl
	{
		/// <summary>
		/// One static pool is shared by every ServerTracker instance, so downloads from all
		/// trackers compete for the same workers.
		/// </summary>
		internal static ThreadPool ThreadPool = new ThreadPool(30, 100);

		public string DataURL = null;
		public bool FullSync = true;
		public int LimitKB = 0;
		public bool EnableDisplayUpdate = true;
		public bool EnableServerUpdate = true;
		public DateTime LastDataReceivedTime = DateTime.MinValue;

		public VisualData.ServerPerformance.PerfData Data = null;

		private object readingsSyncRoot = new object();
		/// <summary>
		/// Set on the UI thread by RunUpdate and cleared in the worker's finally block, so only one
		/// download per tracker is queued at a time.
		/// </summary>
		private bool readingActive = false;
		/// <summary>
		/// Set when a download returns more than 100, so InvalidateData queues the next download at
		/// once instead of waiting for the 10-second tick.
		/// </summary>
		private bool readingRetry = false;
		/// <summary>
		/// The worker sets these two flags and InvalidateData consumes them on the UI thread;
		/// updatePendingOK tells success from failure.
		/// </summary>
		private bool updatePending = false;
		private bool updatePendingOK = false;
		private String readingStatus = null;
		/// <summary>
		/// Starts true, so timer ticks and downloads do nothing until StartOperation is called.
		/// </summary>
		private bool closed = true;
		private Color labelBackColor;
		/// <summary>
		/// Counts consecutive downloads that returned zero and is reset by any non-empty one;
		/// DownloadStateEnd turns the label blue once it exceeds 60.
		/// </summary>
		private int zeroLengthUpdates = 0;

		public VisualData.GraphBlock Graph = new VisualData.GraphBlock();
		public System.Windows.Forms.Label labelRight;
		private System.Windows.Forms.Timer updateTimer;
		private System.Windows.Forms.Timer updateTimer1S;
		private System.Windows.Forms.Panel panel1;
		public bool DoubleClickFlag = false;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem maximizeThisToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem reSyncDataFileToolStripMenuItem;
		private System.ComponentModel.IContainer components;

		public ServerTracker()
		{
			this.InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.panel1 = new System.Windows.Forms.Panel();
			this.updateTimer = new System.Windows.Forms.Timer(this.components);
			this.updateTimer1S = new System.Windows.Forms.Timer(this.components);
			this.labelRight = new System.Windows.Forms.Label();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.maximizeThisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.reSyncDataFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(384, 200);
			this.panel1.TabIndex = 0;
			// 
			// updateTimer
			// 
			this.updateTimer.Enabled = true;
			this.updateTimer.Interval = 10000;
			this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
			// 
			// updateTimer1S
			// 
			this.updateTimer1S.Enabled = true;
			this.updateTimer1S.Interval = 300;
			this.updateTimer1S.Tick += new System.EventHandler(this.updateTimer1S_Tick);
			// 
			// labelRight
			// 
			this.labelRight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.labelRight.ContextMenuStrip = this.contextMenuStrip1;
			this.labelRight.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.labelRight.Location = new System.Drawing.Point(384, 0);
			this.labelRight.Name = "labelRight";
			this.labelRight.Size = new System.Drawing.Size(40, 200);
			this.labelRight.TabIndex = 1;
			this.labelRight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.labelRight.DoubleClick += new System.EventHandler(this.labelRight_DoubleClick);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.maximizeThisToolStripMenuItem,
            this.refreshToolStripMenuItem,
            this.toolStripMenuItem1,
            this.reSyncDataFileToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(160, 98);
			// 
			// maximizeThisToolStripMenuItem
			// 
			this.maximizeThisToolStripMenuItem.Name = "maximizeThisToolStripMenuItem";
			this.maximizeThisToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
			this.maximizeThisToolStripMenuItem.Text = "Maximize This";
			this.maximizeThisToolStripMenuItem.Click += new System.EventHandler(this.maximizeThisToolStripMenuItem_Click);
			// 
			// refreshToolStripMenuItem
			// 
			this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
			this.refreshToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.refreshToolStripMenuItem.Text = "Refresh";
			this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(153, 6);
			// 
			// reSyncDataFileToolStripMenuItem
			// 
			this.reSyncDataFileToolStripMenuItem.Name = "reSyncDataFileToolStripMenuItem";
			this.reSyncDataFileToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
			this.reSyncDataFileToolStripMenuItem.Text = "Re-Sync Data File";
			this.reSyncDataFileToolStripMenuItem.Click += new System.EventHandler(this.reSyncDataFileToolStripMenuItem_Click);
			// 
			// ServerTracker
			// 
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.labelRight);
			this.Controls.Add(this.panel1);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "ServerTracker";
			this.Size = new System.Drawing.Size(424, 200);
			this.Load += new System.EventHandler(this.ServerTracker_Load);
			this.DoubleClick += new System.EventHandler(this.ServerTracker_DoubleClick);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void ServerTracker_Load(object sender, EventArgs e)
		{
			labelBackColor = labelRight.BackColor;

			string shortName = DataURL.Replace('/', '_').Replace('\\', '_').Replace(':', '_').Replace('?', '_').Replace('&', '_');
			lock (readingsSyncRoot)
			{
				bool forceFullSync = false;
				String usePath;
				// With altMappings the VisualData folder lives under local application data;
				// otherwise it is relative to the current directory.
				if (VisualData.Config.altMappings)
					usePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\";
				else
					usePath = "";
				if (!Directory.Exists(usePath + "VisualData"))
					Directory.CreateDirectory(usePath + "VisualData");

				String tDataStoreFilename = "perfData_" + shortName + ".log";
				// A log left in the working directory is moved into the VisualData folder, or
				// deleted if that folder already has one.
				if (File.Exists(tDataStoreFilename))
				{
					if (File.Exists(usePath + "VisualData\\" + tDataStoreFilename))
						File.Delete(tDataStoreFilename);
					else
						File.Move(tDataStoreFilename,usePath + "VisualData\\" + tDataStoreFilename);
				}
				tDataStoreFilename = usePath + "VisualData\\" + tDataStoreFilename;

				if (FullSync)
				{
					try
					{
						if (File.Exists(tDataStoreFilename))
						{
							FileInfo tDataStoreFile = new FileInfo(tDataStoreFilename);
							// Files over DataFileSizeMaxKb are trimmed to DataFileSizeTrimToKb; an
							// empty file is treated like a missing one and forces a full resync.
							if (tDataStoreFile.Length > Config.DataFileSizeMaxKb * 1024)
							{
								VisualData.Tools.TrimFile(tDataStoreFilename, Config.DataFileSizeTrimToKb, true);
							}
							else if (tDataStoreFile.Length == 0)
								forceFullSync = true;						}
						else
						{
							// Первый запуск - нет локального файла, надо делать полную синхронизацию.
							forceFullSync = true;
						}
					}
					catch
					{
						// Any error while rotating the file is shown, and a full resync is
						// requested.
						MessageBox.Show("Unexpected error while rotating DB file " + tDataStoreFilename);
						forceFullSync = true;
					}
				}

				// Without FullSync, PerfData gets a null path and LimitKB is its only bound.
				Data = new PerfData(FullSync ? tDataStoreFilename : null, false, LimitKB);
				Data.ForceResync = forceFullSync;
				Data.AssignGraph(Graph.GraphObject);
			}
			Graph.Dock = DockStyle.Fill;
			
			panel1.Controls.Add(Graph);
			Graph.GraphObject.ApplyControlParameters();
			Graph.GraphObject.ScrollToRight();
		}

		public void StartOperation()
		{
			closed = false;
			RunUpdate(false);
		}
        
		private void DownloadStateBegin()
		{
			labelRight.BackColor = Color.FromArgb(190, 100, 100);
		}
		private void DownloadStateEnd()
		{
			// Over 60 empty updates in a row, the label turns blue and LastDataReceivedTime is
			// left unchanged.
			if (zeroLengthUpdates > 60)
			{
				// если долго ничего не обновляется - то посчитаем что на сервере что-то пошло не так
				labelRight.BackColor = Color.FromArgb(100, 100, 190);
			}
			else
			{
				LastDataReceivedTime = DateTime.Now;
				labelRight.BackColor = labelBackColor;
			}
		}

		private void AddReadingsThread()
		{
			lock (readingsSyncRoot)
			{
				// CloseStatistics sets closed under the same lock, so no download can start after
				// the final flush.
				if (closed) return;
				try
				{
					// If Live is unchecked, nothing is fetched, but the finally block still clears
					// readingActive.
					if (Graph.CheckBoxLive.Checked)
					{
						// Data is still null before Load runs; the status shows "Loading..." and
						// counts as success.
						if (Data == null)
						{
							readingStatus = "Loading...";
							updatePending = true;
							updatePendingOK = true;
							return;
						}

						String passwordParameter = "";
						if (Config.Password != null)
						{
							passwordParameter = "&k=" + Config.Password;
						}

						int readLength = Data.AddNewReadings(DataURL, passwordParameter);
						if (readLength == 0)
							zeroLengthUpdates++;
						else
							zeroLengthUpdates = 0;
						if (readLength > 100) readingRetry = true;

						readingStatus = DateTime.Now + "      " + DataURL;
						updatePending = true;
						updatePendingOK = true;
					}
				}
				catch (Exception e)
				{
					readingStatus = e.Message;
					updatePending = true;
					updatePendingOK = false;
					// Errors reach the UI as a status text, and updatePendingOK is false, so the
					// label stays in its download colour.
					SydaRel.API.Debugger.Event("Error: " + e.ToString());
				}
				finally
				{
					readingActive = false;
				}
			}
		}

		internal void RunUpdate(bool force)
		{
			if (closed) return;
			// force, used by Refresh, bypasses EnableServerUpdate but not the readingActive guard.
			if (EnableServerUpdate || force)
			{
				if (!readingActive)
				{
					DownloadStateBegin();
					readingActive = true;
					ThreadPool.AddWorkItem(new System.Threading.ThreadStart(AddReadingsThread));
				}
			}
		}

		private void updateTimer_Tick(object sender, EventArgs e)
		{
			if (closed) return;
			RunUpdate(false);
		}
		private void updateTimer1S_Tick(object sender, EventArgs e)
		{
			InvalidateData();
		}

		public void InvalidateData()
		{
			if (closed) return;
			if (updatePending)
			{
				updatePending = false;
				if (EnableDisplayUpdate)
				{
					Graph.GraphObject.InvalidateAreaCache(Rectangle.Empty, true);
					Graph.LabelStatus.Text = readingStatus;
				}
				// DownloadStateEnd runs only after a successful read, so a failed one keeps the
				// download colour.
				if (updatePendingOK) DownloadStateEnd();
			}
			if (readingRetry)
			{
				readingRetry = false;
				RunUpdate(false);
			}
		}

		public int Flush()
		{
			lock (readingsSyncRoot)
			{
				return Data.Flush();
			}
		}
		/// <summary>
		/// Closing also stops the 10-second timer; the 300 ms timer keeps ticking but
		/// InvalidateData returns early.
		/// </summary>
		public int CloseStatistics()
		{
			lock (readingsSyncRoot)
			{
				closed = true;
				updateTimer.Enabled = false;
				updateTimer.Enabled = false;
				return Flush();
			}
		}

		public void DoubleClickFlagChanged()
		{
			// Toggles the flag and asks the grandparent OverviewForm to redo its layout.
			DoubleClickFlag = !DoubleClickFlag;
			(this.Parent.Parent as OverviewForm).UpdateLayout(true);
		}
		private void labelRight_DoubleClick(object sender, EventArgs e)
		{
			DoubleClickFlagChanged();
		}

		private void ServerTracker_DoubleClick(object sender, EventArgs e)
		{
			DoubleClickFlagChanged();
		}

		private void maximizeThisToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DoubleClickFlagChanged();
		}

		private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
		{
			RunUpdate(true);
		}

		private void reSyncDataFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DialogResult answer = MessageBox.Show("Голубой фон отметки обозначает вероятность потери \r\nсинхронизации с сервером.\r\n\r\nСинхронизация файла данных позволяет продолжить \r\nработу с сервером в том случае, если база данных \r\nпроизводительности на самом сервере была повреждена \r\nили обнулена.\r\n\r\nБудет загружена информация за последний час, \r\nона будет присоединена  к текущим данным.\r\nДальнейший сбор данных продолжится как обычно.", "Точно повторно синхронизировать данные?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
			if (answer == DialogResult.OK)
			{
				// Only sets the flag; the next download through PerfData acts on it.
				Data.ForceResync = true;
			}
		}

	}
}
