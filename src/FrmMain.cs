/*
 * Runs the program's main window. At start it shows the remembered account and either sets that
 * account up as the current team or only shows the saved settings. Signing in replaces the current
 * Team through setupTeam, which fills the contact list from the team's proxy and the other lists
 * from the team's database through Query and getQueryStr. Other threads call the public state, log
 * and reload methods, which hand themselves to the UI thread with BeginInvoke. The settings
 * controls write each change back through TeamMSNApp or the current team, and isLoading keeps the
 * filling of those controls from being written back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DotMSN;
using System.Data.OleDb;
using Microsoft.Win32;

namespace TeamMSN.v3.Standand
{
	/// <summary>
	/// 主窗口: sign-in, contacts, sub-groups, messages, notifies, the log and the settings.
	/// </summary>
	public class FrmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtMSNId;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.CheckBox chkRemeberAccount;
		private System.Windows.Forms.Button btSignIn;
		private System.Windows.Forms.Label lblState;
		private System.Windows.Forms.Button btRegister;
		private System.Windows.Forms.TabControl tabMain;
		private System.Windows.Forms.TabPage tabContacts;
		private System.Windows.Forms.TabPage tabGroups;
		private System.Windows.Forms.TabPage tabMessages;
		private System.Windows.Forms.TabPage tabNotifies;
		private System.Windows.Forms.TabPage tabLog;
		private System.Windows.Forms.TabPage tabSettings;
		private System.Windows.Forms.ListView lsvContacts;
		private System.Windows.Forms.Button btQuickId;
		private System.Windows.Forms.ListView lsvGroups;
		private System.Windows.Forms.Button btNewGroup;
		private System.Windows.Forms.Button btEditGroup;
		private System.Windows.Forms.ListView lsvMessages;
		private System.Windows.Forms.ListView lsvNotifies;
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.CheckBox chkAutoRun;
		private System.Windows.Forms.CheckBox chkShowMainWindow;
		private System.Windows.Forms.GroupBox grpTeam;
		private System.Windows.Forms.CheckBox chkAutoSignIn;
		private System.Windows.Forms.CheckBox chkAllowLeave;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cboMessageAction;
		private System.Windows.Forms.ComboBox cboFileAction;
		private System.Windows.Forms.TextBox txtAdminAccount;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set while the settings are shown, so showing them saves nothing.
		/// </summary>
		private bool isLoading = false;

		public FrmMain() {
			InitializeComponent();
			// The handle is made now, on the main thread, so calls from other threads reach the
			// controls through Invoke even while the window has never been shown.
			CreateHandle();
			// The account fields are filled before either branch, so the remembered account shows
			// even when no team gets set up.
			txtMSNId.Text = TeamMSNApp.RemeberMSNId;
			txtPassword.Text = TeamMSNApp.RemeberMSNPassword;
			chkRemeberAccount.Checked = TeamMSNApp.isRemeberAccount;
			// A remembered account is made the current team, so Main can sign it in by itself.
			if (TeamMSNApp.isRemeberAccount && TeamMSNApp.RemeberMSNId.Length > 0) {
				setupTeam(TeamMSNApp.RemeberMSNId, TeamMSNApp.RemeberMSNPassword);
			} else {
				// Both branches end in loadSettings, here directly or inside setupTeam, so the
				// settings tab shows the saved values from the start.
				loadSettings();
			}
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// Lays out the sign-in row above a six-page tab control. The order of the items in
		/// cboMessageAction and cboFileAction matters: loadSettings and the two
		/// SelectedIndexChanged handlers turn an item's index into the team's action value by
		/// adding one.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmMain));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtMSNId = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.chkRemeberAccount = new System.Windows.Forms.CheckBox();
			this.btSignIn = new System.Windows.Forms.Button();
			this.lblState = new System.Windows.Forms.Label();
			this.btRegister = new System.Windows.Forms.Button();
			this.tabMain = new System.Windows.Forms.TabControl();
			this.tabContacts = new System.Windows.Forms.TabPage();
			this.tabGroups = new System.Windows.Forms.TabPage();
			this.tabMessages = new System.Windows.Forms.TabPage();
			this.tabNotifies = new System.Windows.Forms.TabPage();
			this.tabLog = new System.Windows.Forms.TabPage();
			this.tabSettings = new System.Windows.Forms.TabPage();
			this.lsvContacts = new System.Windows.Forms.ListView();
			this.btQuickId = new System.Windows.Forms.Button();
			this.lsvGroups = new System.Windows.Forms.ListView();
			this.btNewGroup = new System.Windows.Forms.Button();
			this.btEditGroup = new System.Windows.Forms.Button();
			this.lsvMessages = new System.Windows.Forms.ListView();
			this.lsvNotifies = new System.Windows.Forms.ListView();
			this.txtLog = new System.Windows.Forms.TextBox();
			this.chkAutoRun = new System.Windows.Forms.CheckBox();
			this.chkShowMainWindow = new System.Windows.Forms.CheckBox();
			this.grpTeam = new System.Windows.Forms.GroupBox();
			this.chkAutoSignIn = new System.Windows.Forms.CheckBox();
			this.chkAllowLeave = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.cboMessageAction = new System.Windows.Forms.ComboBox();
			this.cboFileAction = new System.Windows.Forms.ComboBox();
			this.txtAdminAccount = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// account
			// 
			this.label1.Location = new System.Drawing.Point(8, 11);
			this.label1.Size = new System.Drawing.Size(64, 17);
			this.label1.Text = "MSN ID :";
			this.txtMSNId.Location = new System.Drawing.Point(76, 8);
			this.txtMSNId.Size = new System.Drawing.Size(176, 21);
			this.txtMSNId.TabIndex = 1;
			this.label2.Location = new System.Drawing.Point(260, 11);
			this.label2.Size = new System.Drawing.Size(72, 17);
			this.label2.Text = "Password :";
			this.txtPassword.Location = new System.Drawing.Point(336, 8);
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(176, 21);
			this.txtPassword.TabIndex = 2;
			this.chkRemeberAccount.Location = new System.Drawing.Point(76, 36);
			this.chkRemeberAccount.Size = new System.Drawing.Size(150, 24);
			this.chkRemeberAccount.TabIndex = 3;
			this.chkRemeberAccount.Text = "Remember account";
			this.btSignIn.Location = new System.Drawing.Point(232, 36);
			this.btSignIn.Size = new System.Drawing.Size(80, 24);
			this.btSignIn.TabIndex = 4;
			this.btSignIn.Text = "Sign in";
			this.btSignIn.Click += new System.EventHandler(this.btSignIn_Click);
			this.lblState.Location = new System.Drawing.Point(320, 40);
			this.lblState.Size = new System.Drawing.Size(104, 17);
			this.lblState.Text = "Offline";
			this.btRegister.Location = new System.Drawing.Point(432, 36);
			this.btRegister.Size = new System.Drawing.Size(80, 24);
			this.btRegister.TabIndex = 5;
			this.btRegister.Text = "Register";
			this.btRegister.Click += new System.EventHandler(this.btRegister_Click);
			// 
			// tabMain
			// 
			this.tabMain.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.tabContacts, this.tabGroups, this.tabMessages, this.tabNotifies, this.tabLog, this.tabSettings});
			this.tabMain.Location = new System.Drawing.Point(8, 68);
			this.tabMain.Size = new System.Drawing.Size(504, 360);
			this.tabMain.TabIndex = 6;
			this.tabContacts.Text = "Contacts";
			this.tabGroups.Text = "Sub-Groups";
			this.tabMessages.Text = "Messages";
			this.tabNotifies.Text = "Notifies";
			this.tabLog.Text = "Log";
			this.tabSettings.Text = "Settings";
			// 
			// lsvContacts
			// 
			this.lsvContacts.Columns.Add("Name", 110);
			this.lsvContacts.Columns.Add("Address", 190);
			this.lsvContacts.Columns.Add("State", 70);
			this.lsvContacts.Columns.Add("Quick ID", 100);
			this.lsvContacts.FullRowSelect = true;
			this.lsvContacts.MultiSelect = false;
			this.lsvContacts.Location = new System.Drawing.Point(4, 4);
			this.lsvContacts.Size = new System.Drawing.Size(488, 288);
			this.lsvContacts.View = System.Windows.Forms.View.Details;
			this.lsvContacts.DoubleClick += new System.EventHandler(this.btQuickId_Click);
			this.btQuickId.Location = new System.Drawing.Point(412, 298);
			this.btQuickId.Size = new System.Drawing.Size(80, 24);
			this.btQuickId.Text = "Quick ID";
			this.btQuickId.Click += new System.EventHandler(this.btQuickId_Click);
			this.tabContacts.Controls.Add(this.lsvContacts);
			this.tabContacts.Controls.Add(this.btQuickId);
			// 
			// lsvGroups
			// 
			this.lsvGroups.Columns.Add("Name", 300);
			this.lsvGroups.Columns.Add("Quick ID", 170);
			this.lsvGroups.FullRowSelect = true;
			this.lsvGroups.MultiSelect = false;
			this.lsvGroups.Location = new System.Drawing.Point(4, 4);
			this.lsvGroups.Size = new System.Drawing.Size(488, 288);
			this.lsvGroups.View = System.Windows.Forms.View.Details;
			this.btNewGroup.Location = new System.Drawing.Point(324, 298);
			this.btNewGroup.Size = new System.Drawing.Size(80, 24);
			this.btNewGroup.Text = "New";
			this.btNewGroup.Click += new System.EventHandler(this.btNewGroup_Click);
			this.btEditGroup.Location = new System.Drawing.Point(412, 298);
			this.btEditGroup.Size = new System.Drawing.Size(80, 24);
			this.btEditGroup.Text = "Edit";
			this.btEditGroup.Click += new System.EventHandler(this.btEditGroup_Click);
			this.tabGroups.Controls.Add(this.lsvGroups);
			this.tabGroups.Controls.Add(this.btNewGroup);
			this.tabGroups.Controls.Add(this.btEditGroup);
			// 
			// lsvMessages, lsvNotifies
			// 
			foreach (ListView lsv in new ListView[]{this.lsvMessages, this.lsvNotifies}) {
				lsv.Columns.Add("Sender", 130);
				lsv.Columns.Add("Time", 130);
				lsv.Columns.Add("Text", 210);
				lsv.FullRowSelect = true;
				lsv.Location = new System.Drawing.Point(4, 4);
				lsv.Size = new System.Drawing.Size(488, 318);
				lsv.View = System.Windows.Forms.View.Details;
			}
			this.tabMessages.Controls.Add(this.lsvMessages);
			this.tabNotifies.Controls.Add(this.lsvNotifies);
			// 
			// txtLog
			// 
			this.txtLog.Location = new System.Drawing.Point(4, 4);
			this.txtLog.Multiline = true;
			this.txtLog.ReadOnly = true;
			this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtLog.Size = new System.Drawing.Size(488, 318);
			this.tabLog.Controls.Add(this.txtLog);
			// 
			// settings
			// 
			this.chkAutoRun.Location = new System.Drawing.Point(12, 8);
			this.chkAutoRun.Size = new System.Drawing.Size(300, 24);
			this.chkAutoRun.Text = "Run TeamMSN when Windows starts";
			this.chkAutoRun.CheckedChanged += new System.EventHandler(this.chkAutoRun_CheckedChanged);
			this.chkShowMainWindow.Location = new System.Drawing.Point(12, 32);
			this.chkShowMainWindow.Size = new System.Drawing.Size(300, 24);
			this.chkShowMainWindow.Text = "Show the main window at start";
			this.chkShowMainWindow.CheckedChanged += new System.EventHandler(this.chkShowMainWindow_CheckedChanged);
			this.grpTeam.Location = new System.Drawing.Point(8, 64);
			this.grpTeam.Size = new System.Drawing.Size(484, 200);
			this.grpTeam.Text = "Team";
			this.chkAutoSignIn.Location = new System.Drawing.Point(8, 20);
			this.chkAutoSignIn.Size = new System.Drawing.Size(300, 24);
			this.chkAutoSignIn.Text = "Sign in automatically";
			this.chkAutoSignIn.CheckedChanged += new System.EventHandler(this.chkAutoSignIn_CheckedChanged);
			this.chkAllowLeave.Location = new System.Drawing.Point(8, 44);
			this.chkAllowLeave.Size = new System.Drawing.Size(300, 24);
			this.chkAllowLeave.Text = "Members may leave a chat";
			this.chkAllowLeave.CheckedChanged += new System.EventHandler(this.chkAllowLeave_CheckedChanged);
			this.label3.Location = new System.Drawing.Point(8, 80);
			this.label3.Size = new System.Drawing.Size(160, 17);
			this.label3.Text = "A member's text is :";
			this.cboMessageAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboMessageAction.Items.AddRange(new object[] {"A chat message", "A notify", "A message on the board", "Ask the member"});
			this.cboMessageAction.Location = new System.Drawing.Point(172, 76);
			this.cboMessageAction.Size = new System.Drawing.Size(200, 21);
			this.cboMessageAction.SelectedIndexChanged += new System.EventHandler(this.cboMessageAction_SelectedIndexChanged);
			this.label4.Location = new System.Drawing.Point(8, 112);
			this.label4.Size = new System.Drawing.Size(160, 17);
			this.label4.Text = "A member's file is :";
			this.cboFileAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboFileAction.Items.AddRange(new object[] {"Sent to the group", "Put in the file store", "Ask the member"});
			this.cboFileAction.Location = new System.Drawing.Point(172, 108);
			this.cboFileAction.Size = new System.Drawing.Size(200, 21);
			this.cboFileAction.SelectedIndexChanged += new System.EventHandler(this.cboFileAction_SelectedIndexChanged);
			this.label5.Location = new System.Drawing.Point(8, 144);
			this.label5.Size = new System.Drawing.Size(160, 17);
			this.label5.Text = "Admin account :";
			this.txtAdminAccount.Location = new System.Drawing.Point(172, 140);
			this.txtAdminAccount.Size = new System.Drawing.Size(200, 21);
			this.txtAdminAccount.TextChanged += new System.EventHandler(this.txtAdminAccount_TextChanged);
			this.grpTeam.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.chkAutoSignIn, this.chkAllowLeave, this.label3, this.cboMessageAction, this.label4, this.cboFileAction, this.label5, this.txtAdminAccount});
			this.tabSettings.Controls.AddRange(new System.Windows.Forms.Control[] {this.chkAutoRun, this.chkShowMainWindow, this.grpTeam});
			// 
			// FrmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(520, 436);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.label1, this.txtMSNId, this.label2, this.txtPassword, this.chkRemeberAccount, this.btSignIn, this.lblState, this.btRegister, this.tabMain});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "FrmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "TeamMSN";
			this.ResumeLayout(false);
		}
		#endregion

		#region 状态
		public void switchOffline() {
			setState("Offline", true);
		}

		public void switchOnline() {
			setState("Online", false);
		}

		/// <summary>
		/// Starts the animation at zero dots, so the label reads just "Connecting".
		/// </summary>
		public void switchConnecting() {
			setConnectingState(0);
		}

		/// <summary>
		/// 连接动画: one more dot each step, up to three.
		/// </summary>
		public void setConnectingState(long c) {
			// c % 4 picks the dot count: c = 5 gives one dot, c = 7 gives three, and c = 8 starts
			// again with none.
			setState("Connecting" + new string('.', (int)(c % 4)), false);
		}

		/// <summary>
		/// Shows the state; the account can be edited, and the button signs in, only while offline.
		/// </summary>
		private void setState(string state, bool offline) {
			// A call from another thread is posted to the UI thread, and this method returns at
			// once; the call then runs again there with the same values.
			if (InvokeRequired) {
				BeginInvoke(new MethodInvoker(delegate { setState(state, offline); }));
				return;
			}
			lblState.Text = state;
			btSignIn.Text = offline ? "Sign in" : "Sign out";
			txtMSNId.Enabled = txtPassword.Enabled = offline;
		}

		private delegate void StringHandler(string str);

		public void addLog(string str) {
			if (InvokeRequired) {
				// BeginInvoke only queues the call, so a worker thread that logs does not wait for
				// the UI thread.
				BeginInvoke(new StringHandler(addLog), new object[]{str});
				return;
			}
			// Each entry ends with CRLF, so the multiline box shows one entry per line.
			txtLog.AppendText(str + "\r\n");
		}

		public void setIsRegisted(bool isRegisted) {
			btRegister.Visible = !isRegisted;
		}

		/// <summary>
		/// The register form opens modal over this window once the caller has returned, so a start
		/// that shows it still signs in by itself.
		/// </summary>
		public void showFrmRegister() {
			BeginInvoke(new MethodInvoker(showRegisterDialog));
		}

		private void showRegisterDialog() {
			// This check stops a second request from opening the form again while it is already
			// shown.
			if (!TeamMSNApp.frmRegister.Visible) {
				showDialog(TeamMSNApp.frmRegister, this);
			}
		}

		/// <summary>
		/// Opens a dialog over the owner, or alone when there is none. Under Mono the exit chosen while
		/// it is open ends only the dialog's loop, so the exit is repeated once the dialog has closed.
		/// </summary>
		internal static void showDialog(Form frm, Form owner) {
			frm.ShowDialog(owner);
			if (TeamMSNApp.frmMain == null) {
				Application.Exit();
			}
		}

		/// <summary>
		/// Closing the window hides it; the tray keeps the program until its exit.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e) {
			// Only the window stored in TeamMSNApp.frmMain cancels its close. Once that field no
			// longer points here, the close goes ahead and the form really closes.
			if (TeamMSNApp.frmMain == this) {
				e.Cancel = true;
				this.Hide();
			}
			base.OnFormClosing(e);
		}
		#endregion

		#region 登录
		private void btSignIn_Click(object sender, System.EventArgs e) {
			// Any state other than offline, connecting included, makes the button a sign-out,
			// which matches the text setState gives it.
			if (TeamMSNApp.state != TeamMSNApp.StateType.STATE_OFFLINE) {
				TeamMSNApp.CurrentTeam.Offline();
				return;
			}
			if (txtMSNId.Text.Trim().Length == 0) {
				Utils.MsgBox(this, "Please input the MSN ID.");
				txtMSNId.Focus();
				return;
			}
			// The password is checked but not trimmed, so leading or trailing spaces count as part
			// of it, unlike in the ID.
			if (txtPassword.Text.Length == 0) {
				Utils.MsgBox(this, "Please input the password.");
				txtPassword.Focus();
				return;
			}
			setupTeam(txtMSNId.Text.Trim(), txtPassword.Text);
			// The remembered values are read back from the new team rather than from the text
			// boxes, so they match what setupTeam was given.
			TeamMSNApp.RemeberMSNId = TeamMSNApp.CurrentTeam.MSNId;
			TeamMSNApp.RemeberMSNPassword = TeamMSNApp.CurrentTeam.MSNPassword;
			TeamMSNApp.setIsRemeberAccount(chkRemeberAccount.Checked);
			// The state switches to connecting before Online is called, so a state that is
			// reported once Online has started comes later and is not overwritten.
			TeamMSNApp.switchConnecting();
			TeamMSNApp.CurrentTeam.Online();
		}

		/// <summary>
		/// Makes the team current, releasing the one before, and shows its data and settings.
		/// </summary>
		private void setupTeam(string tMSNId, string tMSNPassword) {
			// The old team is undone before its replacement takes over CurrentTeam.
			if (TeamMSNApp.CurrentTeam != null) {
				TeamMSNApp.CurrentTeam.UnSetup();
			}
			TeamMSNApp.CurrentTeam = new Team(tMSNId, tMSNPassword);
			TeamMSNApp.CurrentTeam.Setup();
			// All four lists and the settings are reloaded, so nothing of the previous team stays
			// on screen.
			reloadContacts();
			reloadGroups();
			reloadMessages();
			reloadNotifies();
			loadSettings();
		}

		private void btRegister_Click(object sender, System.EventArgs e) {
			TeamMSNApp.showFrmRegister();
		}
		#endregion

		#region 列表
		/// <summary>
		/// A contact going online or offline rebuilds the whole contact list; the event's details
		/// are not read.
		/// </summary>
		public void ContactOnline(ContactEventArgs e) {
			reloadContacts();
		}

		public void ContactOffline(ContactEventArgs e) {
			reloadContacts();
		}

		public void reloadContacts() {
			if (InvokeRequired) {
				BeginInvoke(new MethodInvoker(reloadContacts));
				return;
			}
			// The list is cleared first, so without a team or its proxy it stays empty rather than
			// showing old contacts.
			lsvContacts.Items.Clear();
			Team team = TeamMSNApp.CurrentTeam;
			if (team == null || team.Proxy == null) {
				return;
			}
			foreach (Contact contact in team.Proxy.getContacts()) {
				// The Quick ID column comes from the quickid table with type 0, looked up by the
				// contact's mail.
				ListViewItem itm = new ListViewItem(new string[]{contact.Name, contact.Mail, contact.Online ? "Online" : "Offline",
					team.getQueryStr("select quickid from quickid where type=0 and idemail=?", contact.Mail)});
				// The Tag keeps the mail for btQuickId_Click.
				itm.Tag = contact.Mail;
				lsvContacts.Items.Add(itm);
			}
		}

		public void reloadGroups() {
			lsvGroups.Items.Clear();
			Team team = TeamMSNApp.CurrentTeam;
			if (team == null) {
				return;
			}
			// A null reader leaves the list empty, and a reader that did open is closed after the
			// loop.
			OleDbDataReader row = team.Query("select id,groupname from groups order by groupname");
			while (row != null && row.Read()) {
				string id = row.GetValue(0).ToString();
				ListViewItem itm = new ListViewItem(new string[]{row.GetValue(1).ToString(),
					team.getQueryStr("select quickid from quickid where type=1 and idemail=?", id)});
				// The Tag keeps the id as text; btEditGroup_Click parses it back to an int.
				itm.Tag = id;
				lsvGroups.Items.Add(itm);
			}
			if (row != null) {
				row.Close();
			}
		}

		public void reloadMessages() {
			reloadBoard(lsvMessages, "message");
		}

		public void reloadNotifies() {
			reloadBoard(lsvNotifies, "notify");
		}

		/// <summary>
		/// Fills a list from the message or notify table, the newest first.
		/// </summary>
		private void reloadBoard(ListView lsv, string table) {
			if (InvokeRequired) {
				BeginInvoke(new MethodInvoker(delegate { reloadBoard(lsv, table); }));
				return;
			}
			lsv.Items.Clear();
			if (TeamMSNApp.CurrentTeam == null) {
				return;
			}
			// The table name is only ever one of the two fixed names passed in by reloadMessages
			// and reloadNotifies.
			OleDbDataReader row = TeamMSNApp.CurrentTeam.Query("select sender,sendtime,content from " + table + " order by id desc");
			while (row != null && row.Read()) {
				lsv.Items.Add(new ListViewItem(new string[]{row.GetValue(0).ToString(), row.GetValue(1).ToString(), row.GetValue(2).ToString()}));
			}
			if (row != null) {
				row.Close();
			}
		}

		private void btQuickId_Click(object sender, System.EventArgs e) {
			// Nothing happens without a selection. A double-click on the list also lands here.
			if (lsvContacts.SelectedItems.Count == 0) {
				return;
			}
			FrmContactId frm = new FrmContactId();
			// The contact's mail from the Tag, with type 0, marks the contact, the same type
			// reloadContacts reads.
			frm.setValue(lsvContacts.SelectedItems[0].Tag.ToString(), 0);
			showDialog(frm, this);
			// The list is rebuilt after the dialog closes, so an edited quick ID shows at once.
			reloadContacts();
		}

		private void btNewGroup_Click(object sender, System.EventArgs e) {
			// Without a current team the button does nothing.
			if (TeamMSNApp.CurrentTeam == null) {
				return;
			}
			FrmGroupDetail frm = new FrmGroupDetail();
			frm.doNew();
			showDialog(frm, this);
			reloadGroups();
		}

		private void btEditGroup_Click(object sender, System.EventArgs e) {
			if (lsvGroups.SelectedItems.Count == 0) {
				return;
			}
			FrmGroupDetail frm = new FrmGroupDetail();
			frm.doEditGroup(int.Parse(lsvGroups.SelectedItems[0].Tag.ToString()));
			showDialog(frm, this);
			reloadGroups();
		}
		#endregion

		#region 设置
		/// <summary>
		/// Shows each setting from its saved value; the team's are enabled only while a team exists.
		/// </summary>
		public void loadSettings() {
			if (InvokeRequired) {
				BeginInvoke(new MethodInvoker(loadSettings));
				return;
			}
			// isLoading stays set while the controls are filled, so their change handlers do not
			// save the values being shown.
			isLoading = true;
			RegistryKey rk = Utils.getConfigValues(TeamMSNApp.RunRegDir);
			// Auto-run shows as on when the Run key holds a value named AppName. A missing key or
			// value shows it as off.
			chkAutoRun.Checked = rk != null && rk.GetValue(TeamMSNApp.AppName) != null;
			if (rk != null) {
				rk.Close();
			}
			chkShowMainWindow.Checked = TeamMSNApp.isShowMainWindow;
			Team team = TeamMSNApp.CurrentTeam;
			// The team box is disabled without a team, which keeps its handlers from being fired
			// by the user, and each of those handlers uses CurrentTeam.
			grpTeam.Enabled = team != null;
			if (team != null) {
				chkAutoSignIn.Checked = team.isAutoSignIn;
				chkAllowLeave.Checked = team.isAllowUserLeaveOnChat;
				// Each action value is one above its combo index: value 1 selects index 0, the
				// first item, and value 4 selects index 3.
				cboMessageAction.SelectedIndex = (int)team.receiveMessageAction - 1;
				cboFileAction.SelectedIndex = (int)team.receiveFileAction - 1;
				txtAdminAccount.Text = team.adminAccount;
			}
			isLoading = false;
		}

		private void chkAutoRun_CheckedChanged(object sender, System.EventArgs e) {
			if (isLoading) {
				return;
			}
			// The Run key is created first when it does not exist yet, before the choice is saved.
			if (!Utils.isRegExist(TeamMSNApp.RunRegDir)) {
				Utils.createSubReg(TeamMSNApp.RunRegDir);
			}
			TeamMSNApp.setIsAutoRun(chkAutoRun.Checked);
		}

		private void chkShowMainWindow_CheckedChanged(object sender, System.EventArgs e) {
			if (!isLoading) {
				TeamMSNApp.setIsShowMainWindow(chkShowMainWindow.Checked);
			}
		}

		private void chkAutoSignIn_CheckedChanged(object sender, System.EventArgs e) {
			if (!isLoading) {
				TeamMSNApp.CurrentTeam.setIsAutoSignIn(chkAutoSignIn.Checked);
			}
		}

		private void chkAllowLeave_CheckedChanged(object sender, System.EventArgs e) {
			if (!isLoading) {
				TeamMSNApp.CurrentTeam.setIsAllowUserLeaveOnChat(chkAllowLeave.Checked);
			}
		}

		private void cboMessageAction_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (!isLoading) {
				// Adding one reverses the mapping in loadSettings: index 2 stores value 3.
				TeamMSNApp.CurrentTeam.setReceiveMessageAction((TeamMSNApp.ReceiveMessageActionType)(cboMessageAction.SelectedIndex + 1));
			}
		}

		private void cboFileAction_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (!isLoading) {
				TeamMSNApp.CurrentTeam.setReceiveFileAction((TeamMSNApp.ReceiveFileActionType)(cboFileAction.SelectedIndex + 1));
			}
		}

		private void txtAdminAccount_TextChanged(object sender, System.EventArgs e) {
			if (!isLoading) {
				// Every keystroke trims the account and saves it under the team's Name with the
				// key AdminAccount.
				TeamMSNApp.CurrentTeam.adminAccount = txtAdminAccount.Text.Trim();
				TeamMSNApp.saveConfigValue(TeamMSNApp.CurrentTeam.Name, "AdminAccount", TeamMSNApp.CurrentTeam.adminAccount);
			}
		}
		#endregion
	}
}
