/*
 * The caller shows the dialog and then reads its public controls: the checked servers in
 * listView1, the password, the offline flag and one of four load modes, with full sync
 * preselected. The constructor builds the controls before LoadServers fills listView1 from
 * servers.xml.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using SydaRel.API.ComponentModel.Configuration;
using SydaRel.API.Tools;

namespace VisualDataServerMonitor
{
    /// <summary>
    /// Start dialog: the servers of servers.xml beside the program, all checked, the password,
    /// offline start and how much local data each graph loads.
    /// </summary>
    public class ModeSelector : Form
    {
        /// <summary>
        /// Last kilobytes of each data file loaded by the two limited full sync modes.
        /// </summary>
        public static int PerServerKB = 4096;
        /// <summary>
        /// Like PerServerKB, this is read into a radio button label during InitializeComponent, so
        /// a change after construction doesn't show on a dialog that already exists.
        /// </summary>
        public static int PerServerLinearKB = 16384;

        public System.Windows.Forms.ListView listView1;
        public System.Windows.Forms.TextBox textBoxPassword;
        public System.Windows.Forms.CheckBox checkBoxOffline;
        public System.Windows.Forms.RadioButton radioButtonFull;
        public System.Windows.Forms.RadioButton radioButtonFullNotAll;
        public System.Windows.Forms.RadioButton radioButtonFullNotAllButMany;
        public System.Windows.Forms.RadioButton radioButtonLast60;
        private System.Windows.Forms.ColumnHeader columnHeaderUrl;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        public ModeSelector()
        {
            this.InitializeComponent();
            this.LoadServers();
        }

        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeaderUrl = new System.Windows.Forms.ColumnHeader();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.checkBoxOffline = new System.Windows.Forms.CheckBox();
            this.radioButtonFull = new System.Windows.Forms.RadioButton();
            this.radioButtonFullNotAll = new System.Windows.Forms.RadioButton();
            this.radioButtonFullNotAllButMany = new System.Windows.Forms.RadioButton();
            this.radioButtonLast60 = new System.Windows.Forms.RadioButton();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderUrl});
            this.listView1.Location = new System.Drawing.Point(12, 12);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(400, 160);
            this.listView1.TabIndex = 0;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderUrl
            // 
            this.columnHeaderUrl.Text = "Server";
            this.columnHeaderUrl.Width = 380;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(12, 183);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Text = "Password";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(80, 180);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(150, 20);
            this.textBoxPassword.TabIndex = 1;
            // 
            // checkBoxOffline
            // 
            this.checkBoxOffline.AutoSize = true;
            this.checkBoxOffline.Location = new System.Drawing.Point(250, 182);
            this.checkBoxOffline.Name = "checkBoxOffline";
            this.checkBoxOffline.TabIndex = 2;
            this.checkBoxOffline.Text = "Start offline";
            // 
            // radioButtonFull
            // 
            this.radioButtonFull.AutoSize = true;
            this.radioButtonFull.Checked = true;
            this.radioButtonFull.Location = new System.Drawing.Point(12, 212);
            this.radioButtonFull.Name = "radioButtonFull";
            this.radioButtonFull.TabIndex = 3;
            this.radioButtonFull.Text = "Full sync, load the whole data file";
            // 
            // radioButtonFullNotAll
            // 
            this.radioButtonFullNotAll.AutoSize = true;
            this.radioButtonFullNotAll.Location = new System.Drawing.Point(12, 236);
            this.radioButtonFullNotAll.Name = "radioButtonFullNotAll";
            this.radioButtonFullNotAll.TabIndex = 4;
            this.radioButtonFullNotAll.Text = "Full sync, load the last " + PerServerKB + " KB";
            // 
            // radioButtonFullNotAllButMany
            // 
            this.radioButtonFullNotAllButMany.AutoSize = true;
            this.radioButtonFullNotAllButMany.Location = new System.Drawing.Point(12, 260);
            this.radioButtonFullNotAllButMany.Name = "radioButtonFullNotAllButMany";
            this.radioButtonFullNotAllButMany.TabIndex = 5;
            this.radioButtonFullNotAllButMany.Text = "Full sync, load the last " + PerServerLinearKB + " KB";
            // 
            // radioButtonLast60
            // 
            this.radioButtonLast60.AutoSize = true;
            this.radioButtonLast60.Location = new System.Drawing.Point(12, 284);
            this.radioButtonLast60.Name = "radioButtonLast60";
            this.radioButtonLast60.TabIndex = 6;
            this.radioButtonLast60.Text = "Last 60 minutes, no data file";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(256, 312);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 7;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(337, 312);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancel";
            // 
            // ModeSelector
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(424, 347);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.radioButtonLast60);
            this.Controls.Add(this.radioButtonFullNotAllButMany);
            this.Controls.Add(this.radioButtonFullNotAll);
            this.Controls.Add(this.radioButtonFull);
            this.Controls.Add(this.checkBoxOffline);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.listView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ModeSelector";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Performance Overview - Servers";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Each item of the "servers" list gives a url and, optionally, a name kept in the Tag.
        /// </summary>
        private void LoadServers()
        {
            string fileName = Path.Combine(SydaRelApplication.BaseFolder, "servers.xml");
            // Without the file the list stays empty, and the dialog still opens.
            if (!File.Exists(fileName))
            {
                return;
            }
            foreach (StringDictionary server in new XmlConfiguration(fileName).GetList("servers"))
            {
                // The url is the visible text; the name, null when the entry has none, is kept in
                // the Tag for the caller.
                ListViewItem lvi = new ListViewItem(server["url"]);
                lvi.Tag = server["name"];
                lvi.Checked = true;
                listView1.Items.Add(lvi);
            }
        }
    }
}
