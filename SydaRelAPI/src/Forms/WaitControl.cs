using System;
using System.Drawing;
using System.Web;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using SydaRel.API.Web.Server;
using SydaRel.API.IO;
using SydaRel.API.Debug;
using SydaRel.API.Web;

namespace SydaRel.API.Forms
{
	/// <summary>
    /// Wait dialog control; some concept of animation
    /// during indeterminate wait time periods.  Note that the
    /// progress and text members must be set on the UI thread,
    /// after the UI thread has had a chance to create the necessary
    /// controls.
	/// </summary>
	public class WaitControl : System.Windows.Forms.UserControl, IWaitControl
	{
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelProgressComment;
		private System.Windows.Forms.Label labelDescription;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public WaitControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelProgressComment = new System.Windows.Forms.Label();
			this.labelDescription = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.progressBar1.Location = new System.Drawing.Point(16, 72);
			this.progressBar1.Maximum = 1000;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(352, 23);
			this.progressBar1.TabIndex = 0;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonCancel.Location = new System.Drawing.Point(384, 72);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// labelProgressComment
			// 
			this.labelProgressComment.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.labelProgressComment.Location = new System.Drawing.Point(16, 96);
			this.labelProgressComment.Name = "labelProgressComment";
			this.labelProgressComment.Size = new System.Drawing.Size(440, 23);
			this.labelProgressComment.TabIndex = 2;
			// 
			// labelDescription
			// 
			this.labelDescription.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.labelDescription.Location = new System.Drawing.Point(80, 16);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(376, 48);
			this.labelDescription.TabIndex = 3;
			// 
			// WaitControl
			// 
			this.Controls.Add(this.labelDescription);
			this.Controls.Add(this.labelProgressComment);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.progressBar1);
			this.Name = "WaitControl";
			this.Size = new System.Drawing.Size(472, 120);
			this.ResumeLayout(false);

		}
		#endregion

		bool canceled; // these fields are threadsafe
		bool animate;
		TimeSpan halfAnimatePeriod = TimeSpan.FromSeconds(30);
		/// <summary>
		/// Stays MinValue until Animate is first set.
		/// </summary>
		DateTime startedAnimate = DateTime.MinValue;

		void buttonCancel_Click(object sender, EventArgs e)
		{
			// Once set, canceled is never cleared, so Canceled stays true for the life of the
			// control.
			canceled = true;

			if (OnCancelOperation != null)
				OnCancelOperation(this, EventArgs.Empty);
		}

		// threadsafe
		// returns whether or not the cancel button was pressed
		public bool Canceled { get { return canceled; } }

		// threadsafe
		public event EventHandler OnCancelOperation;

		// set on UI thread only
		public int MinValue
		{
			get
			{
				return progressBar1.Minimum;
			}
                        set
                        {
                        	// Setters throw off the UI thread rather than marshalling the call.
                        	if (this.InvokeRequired)
                        		throw new ApplicationException("InvokeRequired, check thread.");

                                progressBar1.Minimum = value;
                        }
		}

		// set on UI thread only
		public int MaxValue
                {
                        get
                        {
                                return progressBar1.Maximum;
                        }
                        set
                        {
                        	if (this.InvokeRequired)
                        		throw new ApplicationException("InvokeRequired, check thread.");

                                progressBar1.Maximum = value;
                        }
                }

		// set on UI thread only
		public int Value
		{
			get
			{
				return progressBar1.Value;
			}
			set
			{
				if (this.InvokeRequired)
					throw new ApplicationException("InvokeRequired, check thread.");

				progressBar1.Value = value;
			}
		}

		// set on UI thread only
		public string Message
		{
			get
			{
				return labelDescription.Text;
			}
			set
			{
				if (this.InvokeRequired)
					throw new ApplicationException("InvokeRequired, check thread.");

				labelDescription.Text = value;
			}
		}

		// set on UI thread only
		public string ProgressComment
		{
			get
			{
				return labelProgressComment.Text;
			}
			set
			{
				if (this.InvokeRequired)
					throw new ApplicationException("InvokeRequired, check thread.");

				labelProgressComment.Text = value;
			}
		}

		// threadsafe (call before DoAnimate)
		public bool Animate 
		{ 
			get
			{
				return animate;
			}
			set
			{
				// The start time resets whenever Animate is set while not animating. Setting true
				// again while already animating keeps the original start.
				if (!animate)
					startedAnimate = DateTime.Now;

				animate = value;
			}
		}

		// threadsafe
		public TimeSpan AnimateHalf
		{
			get
			{
				return halfAnimatePeriod;
			}
			set
			{
				// The period is fixed once animating so the bar does not jump.
				if (animate)
					throw new InvalidOperationException( "Cannot set AnimateHalf after Animate = true." );

				halfAnimatePeriod = value;
			}
		}

		// set on UI thread only
		public bool CanCancel 
		{ 
			get
			{
				return buttonCancel.Enabled;
			}
			set
			{
				if (this.InvokeRequired)
					throw new ApplicationException("InvokeRequired, check thread.");

				buttonCancel.Enabled = value;
			}		
		}

		// In animation mode... the ProgressBar is 'indeterminate'
		// Thus, after .5 Animate period is over, we want to try to go to position 'MaxValue',
		// over a long period of time (say 5 times as long) - since we don't know how long the wait could be

		// call DoAnimate on the UI thread in the wait loop
		// if animate is true then we go to the half-way position over halfAnimatePeriod,
		// then gradually move towards MaxValue over a longer time
		public void DoAnimate()
		{
			if (this.InvokeRequired)
				throw new ApplicationException("InvokeRequired, check thread.");

			if (animate)
			{
				// Elapsed time is measured from when Animate was last switched on.
				double seconds = (DateTime.Now - startedAnimate).TotalSeconds;
				double half = halfAnimatePeriod.TotalSeconds;

				// With a 30 second half, Min 0 and Max 1000, the bar reads 250 at 15 s and 500 at
				// 30 s.
				if (seconds < half)
				{
					// go in half way to Max
					this.progressBar1.Value = this.MinValue + (int) Math.Round(( this.MaxValue - this.MinValue ) * 0.5 * (seconds / half));
				}
				else
				{
					// The second half of the range takes 2.5 half-periods, since fracOver / 5
					// reaches 0.5 at fracOver 2.5.
					double extendFactor = 5;
					// we can extend this "Max" factor (virtual max) by slowing the approach to
					// the actual max

					double timeOver = seconds - half;
					double fracOver = timeOver / half;

					// With a 30 second half and Max 1000, the value at 60 s is 1000 * (0.5 + 1/5)
					// = 700, and it reaches 1000 at 105 s.
					int value = this.MinValue + (int) Math.Round( (this.MaxValue - this.MinValue) * (0.5  + fracOver / extendFactor)); 

					// The clamp keeps Value within Maximum, because ProgressBar throws on
					// out-of-range values.
					this.progressBar1.Value = Math.Min(value, this.progressBar1.Maximum);
				}
			}
		}
	}
}
