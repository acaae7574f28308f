/*
 * Dialog that creates or edits a sub-group: a name, an optional quick ID, and members picked from
 * the proxy's contact list. doNew or doEditGroup must be called before showing it; both clear the
 * two lists, tag each item with the contact's mail and, when editing, sort contacts by their
 * groupmember rows. Double-clicks and the arrow buttons move selected items between the lists.
 * Save validates, writes the groups row and a type-1 quickid row keyed by the group id as text,
 * then replaces all groupmember rows with the member list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DotMSN;
using System.Data.OleDb;

namespace TeamMSN.v3.Standand
{
	/// <summary>
	/// 群组详细窗口
	/// </summary>
	public class FrmGroupDetail : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btSave;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.TextBox txtGroupName;
		private System.Windows.Forms.TextBox txtQuickId;
		private System.Windows.Forms.ListView lsvGroupMembers;
		private System.Windows.Forms.ListView lsvContacts;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Button btRemove;
		private System.Windows.Forms.Button btAdd;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// 群组编号
		/// </summary>
		private int groupId = -1;
		/// <summary>
		/// 群组窗口
		/// </summary>
		public FrmGroupDetail() {

			InitializeComponent();
		}
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose(bool disposing) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}		
		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent(){
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmGroupDetail));
			this.label10 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.txtGroupName = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btSave = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.btRemove = new System.Windows.Forms.Button();
			this.btAdd = new System.Windows.Forms.Button();
			this.txtQuickId = new System.Windows.Forms.TextBox();
			this.lsvContacts = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.lsvGroupMembers = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(8, 56);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(66, 17);
			this.label10.TabIndex = 24;
			this.label10.Text = "Members  :";
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(8, 32);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(66, 17);
			this.label14.TabIndex = 20;
			this.label14.Text = "Quick ID :";
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Location = new System.Drawing.Point(8, 8);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(66, 17);
			this.label15.TabIndex = 19;
			this.label15.Text = "Name     :";
			// 
			// txtGroupName
			// 
			this.txtGroupName.Location = new System.Drawing.Point(80, 8);
			this.txtGroupName.MaxLength = 30;
			this.txtGroupName.Name = "txtGroupName";
			this.txtGroupName.Size = new System.Drawing.Size(192, 21);
			this.txtGroupName.TabIndex = 26;
			this.txtGroupName.Text = "";
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(8, 208);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(408, 8);
			this.groupBox1.TabIndex = 29;
			this.groupBox1.TabStop = false;
			// 
			// btSave
			// 
			this.btSave.Location = new System.Drawing.Point(264, 224);
			this.btSave.Name = "btSave";
			this.btSave.Size = new System.Drawing.Size(72, 24);
			this.btSave.TabIndex = 30;
			this.btSave.Text = "Save";
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			// 
			// btCancel
			// 
			this.btCancel.Location = new System.Drawing.Point(344, 224);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(64, 24);
			this.btCancel.TabIndex = 31;
			this.btCancel.Text = "Cancel";
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// btRemove
			// 
			this.btRemove.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btRemove.Location = new System.Drawing.Point(232, 96);
			this.btRemove.Name = "btRemove";
			this.btRemove.Size = new System.Drawing.Size(32, 24);
			this.btRemove.TabIndex = 32;
			this.btRemove.Text = ">>";
			this.btRemove.Click += new System.EventHandler(this.btRemove_Click);
			// 
			// btAdd
			// 
			this.btAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btAdd.Location = new System.Drawing.Point(232, 128);
			this.btAdd.Name = "btAdd";
			this.btAdd.Size = new System.Drawing.Size(32, 24);
			this.btAdd.TabIndex = 33;
			this.btAdd.Text = "<<";
			this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
			// 
			// txtQuickId
			// 
			this.txtQuickId.Location = new System.Drawing.Point(80, 32);
			this.txtQuickId.MaxLength = 10;
			this.txtQuickId.Name = "txtQuickId";
			this.txtQuickId.Size = new System.Drawing.Size(192, 21);
			this.txtQuickId.TabIndex = 34;
			this.txtQuickId.Text = "";
			// 
			// lsvContacts
			// 
			this.lsvContacts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.columnHeader2});
			this.lsvContacts.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lsvContacts.Location = new System.Drawing.Point(272, 64);
			this.lsvContacts.Name = "lsvContacts";
			this.lsvContacts.Size = new System.Drawing.Size(144, 144);
			this.lsvContacts.TabIndex = 35;
			this.lsvContacts.View = System.Windows.Forms.View.Details;
			this.lsvContacts.DoubleClick += new System.EventHandler(this.lsvContacts_DoubleClick);
			this.lsvContacts.SelectedIndexChanged += new System.EventHandler(this.lsvContacts_SelectedIndexChanged);
			// 
			// lsvGroupMembers
			// 
			this.lsvGroupMembers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							  this.columnHeader1});
			this.lsvGroupMembers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lsvGroupMembers.Location = new System.Drawing.Point(80, 64);
			this.lsvGroupMembers.Name = "lsvGroupMembers";
			this.lsvGroupMembers.Size = new System.Drawing.Size(144, 144);
			this.lsvGroupMembers.TabIndex = 36;
			this.lsvGroupMembers.View = System.Windows.Forms.View.Details;
			this.lsvGroupMembers.DoubleClick += new System.EventHandler(this.lsvGroupMembers_DoubleClick);
			this.lsvGroupMembers.SelectedIndexChanged += new System.EventHandler(this.lsvGroupMembers_SelectedIndexChanged);
			// 
			// FrmGroupDetail
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(426, 256);
			this.Controls.Add(this.lsvGroupMembers);
			this.Controls.Add(this.lsvContacts);
			this.Controls.Add(this.txtQuickId);
			this.Controls.Add(this.btAdd);
			this.Controls.Add(this.btRemove);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btSave);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.txtGroupName);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.label14);
			this.Controls.Add(this.label15);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmGroupDetail";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Sub-Group Detail";
			this.Resize += new System.EventHandler(this.FrmGroupDetail_Resize);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// 新建群组
		/// </summary>
		public void doNew() {
			groupId = -1;
			txtGroupName.Text = "";
			txtQuickId.Text = "";
			lsvGroupMembers.Items.Clear();
			lsvContacts.Items.Clear();
			// Called directly to widen each single column to the list width minus 5.
			FrmGroupDetail_Resize(null, null);
			ListViewItem itm = null;
			foreach (Contact contact in TeamMSNApp.CurrentTeam.Proxy.getContacts()) {
				itm = new ListViewItem(new string[]{contact.Name});
				// The Tag holds the mail address that btSave later writes into groupmember.email.
				itm.Tag = contact.Mail;
				lsvContacts.Items.Add(itm);
			}
			this.Text = "Create New Sub-Group";
		}
		/// <summary>
		/// 编辑群组
		/// </summary>
		/// <param name="tGroupId">群组编号</param>
		public void doEditGroup(int tGroupId) {
			groupId = tGroupId;
			txtGroupName.Text = TeamMSNApp.CurrentTeam.getQueryStr("select groupname from groups where id=" + groupId);
			// Group quick IDs are keyed by the id number as text, so group 7 uses idemail '7'.
			txtQuickId.Text = TeamMSNApp.CurrentTeam.getQueryStr("select quickid from quickid where idemail='" + groupId +"'");
			lsvGroupMembers.Items.Clear();
			lsvContacts.Items.Clear();
			FrmGroupDetail_Resize(null, null);
			ListViewItem itm = null;
			foreach (Contact contact in TeamMSNApp.CurrentTeam.Proxy.getContacts()) {
				itm = new ListViewItem(new string[]{contact.Name});
				itm.Tag = contact.Mail;
				// Only contacts returned by the proxy are listed, each in exactly one list:
				// members if a groupmember row exists, otherwise contacts.
				if (TeamMSNApp.CurrentTeam.isExist("select id from groupmember where groupid=" + groupId + " and email='"+Utils.EncodeSQL(contact.Mail)+"'")) {
					lsvGroupMembers.Items.Add(itm);
				} else {
					lsvContacts.Items.Add(itm);
				}
			}
			this.Text = "Edit Sub-Group";
		}
		#region 事件
		private void btCancel_Click(object sender, System.EventArgs e) {
			this.Close();
		}
		private void lsvGroupMembers_SelectedIndexChanged(object sender, System.EventArgs e) {
		}
		/// <summary>
		/// 删除群组成员事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lsvGroupMembers_DoubleClick(object sender, System.EventArgs e) {
			// The item is removed before it is added because a ListViewItem can belong to only one
			// ListView at a time.
			foreach (ListViewItem itm in lsvGroupMembers.SelectedItems) {
				lsvGroupMembers.Items.Remove(itm);
				lsvContacts.Items.Add(itm);
			}
		}
		private void lsvContacts_SelectedIndexChanged(object sender, System.EventArgs e) {
		}
		/// <summary>
		/// 添加群组成员事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lsvContacts_DoubleClick(object sender, System.EventArgs e) {
			foreach (ListViewItem itm in lsvContacts.SelectedItems) {
				lsvContacts.Items.Remove(itm);
				lsvGroupMembers.Items.Add(itm);
			}
		}
		private void FrmGroupDetail_Resize(object sender, System.EventArgs e) {
			// Column widths are left alone while the form is minimised.
			if (this.WindowState != FormWindowState.Minimized) {
				lsvGroupMembers.Columns[0].Width = lsvGroupMembers.Width - 5;
				lsvContacts.Columns[0].Width = lsvContacts.Width - 5;
			}
		}
		private void btRemove_Click(object sender, System.EventArgs e) {
			// The "»" button moves selected items from the left members list to the right contacts
			// list, reusing the double-click handler, which ignores its arguments.
			lsvGroupMembers_DoubleClick(null, null);
		}
		private void btAdd_Click(object sender, System.EventArgs e) {
			lsvContacts_DoubleClick(null, null);
		}
		/// <summary>
		/// 检查并保存数据
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btSave_Click(object sender, System.EventArgs e) {
			if (txtGroupName.Text.Trim().Length == 0) {
				Utils.MsgBox(this, "Please input the group name.");
				txtGroupName.Focus();
				return;
			}
			if (lsvGroupMembers.Items.Count == 0) {
				Utils.MsgBox(this, "Please select the members for your group from the Contact list.");
				lsvContacts.Focus();
				return;
			}
			// The name must be unique among other groups; for a new group the id is -1, so every
			// existing row is compared.
			if (TeamMSNApp.CurrentTeam.isExist("select id from groups where id<>"+groupId+" and groupname='" + Utils.EncodeSQL(txtGroupName.Text.Trim()) + "'")) {
				Utils.MsgBox(this, "This Group Name is not available, please input another.");
				txtGroupName.Focus();
				return;
			}
			if (txtQuickId.Text.Trim().Length > 0) {
				// Only a non-empty quick ID is checked; an empty one is still saved as an empty
				// string below.
				if (TeamMSNApp.CurrentTeam.isExist("select id from quickid where idemail<>'" + groupId + "' and quickid='"+Utils.EncodeSQL(txtQuickId.Text.Trim())+"'")) {
					Utils.MsgBox(this, "This Id is not available, please input another.");
					txtQuickId.Focus();
					return;
				}
			}
			if (groupId > -1) {
				TeamMSNApp.CurrentTeam.Excute("update groups set groupname='" + Utils.EncodeSQL(txtGroupName.Text.Trim()) + "' where id=" + groupId);
			} else {
				TeamMSNApp.CurrentTeam.Excute("insert into groups(groupname,intro) values('" + Utils.EncodeSQL(txtGroupName.Text.Trim()) + "','')");
				// The new id is read back by name, which the check above made unique; a result of
				// -1 skips all the writes below.
				groupId = Utils.toInt(TeamMSNApp.CurrentTeam.getQueryStr("select id from groups where groupname='" + Utils.EncodeSQL(txtGroupName.Text.Trim()) + "'"), -1);
			}
			if (groupId > -1) {
				if (TeamMSNApp.CurrentTeam.isExist("select id from quickid where idemail='" +groupId+"'")) {
					// The update only touches rows of type 1, so a same-keyed row of another type
					// is left unchanged.
					TeamMSNApp.CurrentTeam.Excute("update quickid set quickid='" + Utils.EncodeSQL(txtQuickId.Text.Trim()) +"' where type=1 and idemail='" + groupId + "'");
				} else {
					TeamMSNApp.CurrentTeam.Excute("insert into quickid (idemail,quickid,type) values('" +groupId+"', '"+Utils.EncodeSQL(txtQuickId.Text.Trim())+"',1)");
				}
				// All membership rows are deleted and the list is reinserted, so the stored
				// members match the left list exactly.
				TeamMSNApp.CurrentTeam.Excute("delete * from groupmember where groupid="+groupId);
				foreach (ListViewItem itm in lsvGroupMembers.Items) {
					TeamMSNApp.CurrentTeam.Excute("insert into groupmember(groupid,email) values("+groupId+",'"+Utils.EncodeSQL(itm.Tag.ToString()) +"')");
				}
			}
			this.Close();
		}
		#endregion
	}
}
