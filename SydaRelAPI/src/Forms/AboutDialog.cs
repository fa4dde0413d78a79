/*
 * Modal about box that the caller fills through SetInfo before showing it. The single OK button is
 * both the accept and the cancel button, so Enter and Escape both close the dialog.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace SydaRel.API.Forms
{
	/// <summary>
	/// Shows a program's title, a text and the name and version of its assembly.
	/// </summary>
	public class AboutDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelText;
		private System.Windows.Forms.Label labelAssembly;
		private System.Windows.Forms.Button buttonClose;

		public AboutDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelText = new System.Windows.Forms.Label();
			this.labelAssembly = new System.Windows.Forms.Label();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
			this.labelTitle.Location = new System.Drawing.Point(16, 16);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(360, 24);
			// 
			// labelText
			// 
			this.labelText.Location = new System.Drawing.Point(16, 48);
			this.labelText.Name = "labelText";
			this.labelText.Size = new System.Drawing.Size(360, 120);
			// 
			// labelAssembly
			// 
			this.labelAssembly.Location = new System.Drawing.Point(16, 176);
			this.labelAssembly.Name = "labelAssembly";
			this.labelAssembly.Size = new System.Drawing.Size(272, 23);
			// 
			// buttonClose
			// 
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonClose.Location = new System.Drawing.Point(301, 176);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.TabIndex = 0;
			this.buttonClose.Text = "OK";
			// 
			// AboutDialog
			// 
			this.AcceptButton = this.buttonClose;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(392, 212);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.labelAssembly);
			this.Controls.Add(this.labelText);
			this.Controls.Add(this.labelTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		public void SetInfo(string title, string text, Assembly assembly)
		{
			AssemblyName name = assembly.GetName();
			this.Text = title;
			labelTitle.Text = title;
			labelText.Text = text;
			labelAssembly.Text = name.Name + " " + name.Version;
		}
	}
}
