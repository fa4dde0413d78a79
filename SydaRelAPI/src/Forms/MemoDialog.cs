/*
 * Read-only text viewer whose public ContentBox the caller fills. Its four anchors make it resize
 * with the window, and Enter or Escape closes the dialog.
 */
using System;
using System.Windows.Forms;

namespace SydaRel.API.Forms
{
	/// <summary>
	/// Shows a text in ContentBox, read-only and scrolling, with a button that closes the dialog.
	/// </summary>
	public class MemoDialog : System.Windows.Forms.Form
	{
		public System.Windows.Forms.TextBox ContentBox;
		private System.Windows.Forms.Button buttonClose;

		public MemoDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.ContentBox = new System.Windows.Forms.TextBox();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ContentBox
			// 
			this.ContentBox.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.ContentBox.Location = new System.Drawing.Point(8, 8);
			this.ContentBox.Multiline = true;
			this.ContentBox.Name = "ContentBox";
			this.ContentBox.ReadOnly = true;
			this.ContentBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.ContentBox.Size = new System.Drawing.Size(456, 352);
			this.ContentBox.TabIndex = 1;
			this.ContentBox.WordWrap = false;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonClose.Location = new System.Drawing.Point(389, 368);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.TabIndex = 0;
			this.buttonClose.Text = "OK";
			// 
			// MemoDialog
			// 
			this.AcceptButton = this.buttonClose;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(472, 400);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.ContentBox);
			this.Name = "MemoDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
