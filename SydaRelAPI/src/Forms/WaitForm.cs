/*
 * Fixed progress window with no control box, so the user can't close it; GetWaitControl returns
 * the docked control as an IWaitControl.
 */
using System;
using System.Windows.Forms;

namespace SydaRel.API.Forms
{
	/// <summary>
	/// Progress dialog holding one WaitControl, shown by ModalWait.
	/// </summary>
	public class WaitForm : System.Windows.Forms.Form
	{
		private WaitControl waitControl1;

		public WaitForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.waitControl1 = new WaitControl();
			this.SuspendLayout();
			// 
			// waitControl1
			// 
			this.waitControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.waitControl1.Name = "waitControl1";
			// 
			// WaitForm
			// 
			this.ClientSize = new System.Drawing.Size(472, 120);
			this.ControlBox = false;
			this.Controls.Add(this.waitControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "WaitForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Please wait";
			this.ResumeLayout(false);
		}

		public IWaitControl GetWaitControl()
		{
			return waitControl1;
		}
	}
}
