/*
 * Dialog that sets the quick ID for one contact or group. setValue must be called before showing
 * it: it stores the key and its type, words the prompt, and prefills the text box with the quick
 * ID already stored for that key. OK checks that the entry is not empty and is not used by another
 * key, then updates the existing quickid row or inserts a new one and closes. Cancel closes
 * without writing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;

namespace TeamMSN.v3.Standand
{
	/// <summary>
	/// ID窗口
	/// </summary>
	public class FrmContactId : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lblPrompt;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// 联系人ID
		/// </summary>
		private string idEmail;
		/// <summary>
		/// ID类型
		/// </summary>
		private int idType = -1;
		private System.Windows.Forms.TextBox txtId;
		/// <summary>
		/// ID窗口
		/// </summary>
		public FrmContactId(){
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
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
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent(){
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmContactId));
			this.btCancel = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.txtId = new System.Windows.Forms.TextBox();
			this.lblPrompt = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btCancel
			// 
			this.btCancel.Location = new System.Drawing.Point(240, 80);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(72, 24);
			this.btCancel.TabIndex = 13;
			this.btCancel.Text = "Cancel";
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(160, 80);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(72, 24);
			this.btOK.TabIndex = 12;
			this.btOK.Text = "OK";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(8, 64);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(328, 8);
			this.groupBox1.TabIndex = 11;
			this.groupBox1.TabStop = false;
			// 
			// txtId
			// 
			this.txtId.Location = new System.Drawing.Point(8, 24);
			this.txtId.MaxLength = 10;
			this.txtId.Name = "txtId";
			this.txtId.Size = new System.Drawing.Size(304, 21);
			this.txtId.TabIndex = 8;
			this.txtId.Text = "";
			// 
			// lblPrompt
			// 
			this.lblPrompt.AutoSize = true;
			this.lblPrompt.Location = new System.Drawing.Point(8, 8);
			this.lblPrompt.Name = "lblPrompt";
			this.lblPrompt.Size = new System.Drawing.Size(110, 17);
			this.lblPrompt.TabIndex = 7;
			this.lblPrompt.Text = "New quick ID for ";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(56, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(256, 16);
			this.label2.TabIndex = 14;
			this.label2.Text = "Note : Quick ID not null.";
			// 
			// FrmContactId
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(338, 112);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.txtId);
			this.Controls.Add(this.lblPrompt);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmContactId";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Input New Id ";
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// 设置对话窗
		/// </summary>
		/// <param name="tIdEmail">联系人ID</param>
		/// <param name="tIdType">编号类型， 0:联系人， 1：群组</param>
		public void setValue(string tIdEmail, int tIdType) {
			idEmail = tIdEmail;
			idType = tIdType;
			// Any type other than 0 or 1 leaves the default prompt text.
			if (idType == 0) {
				lblPrompt.Text = "New quick ID for contact \"" + idEmail + "\"";
			} else if (idType == 1) {
				lblPrompt.Text = "New quick ID for group \"" + idEmail + "\"";
			}
			txtId.Text = TeamMSNApp.CurrentTeam.getQueryStr("select quickid from quickid where idemail='" + Utils.EncodeSQL(idEmail) +"'");
		}
		private void btCancel_Click(object sender, System.EventArgs e) {
			this.Close();
		}
		/// <summary>
		/// 保存快速ID
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btOK_Click(object sender, System.EventArgs e) {
			// Whitespace-only input is rejected, and the trimmed text is what gets checked and
			// saved.
			if (txtId.Text.Trim().Length <= 0) {
				Utils.MsgBox(this, "Please input quick Id.");
				txtId.Focus();
				return;
			}
			// The check excludes rows with this same idemail, so saving a contact's current quick
			// ID again passes, while an ID held by another key is refused.
			if (!TeamMSNApp.CurrentTeam.getQueryStr("select idemail from quickid where quickid='" + Utils.EncodeSQL(txtId.Text.Trim()) + "' and idemail<>'" + Utils.EncodeSQL(idEmail) + "'").Equals("")) {
				Utils.MsgBox(this, "This quick ID is not available, please give another.");
				txtId.Focus();
				return;
			}
			string sql = "";
			// The row lookup chooses update or insert; a null reader or no row both lead to the
			// insert below.
			OleDbDataReader row = TeamMSNApp.CurrentTeam.Query("select id,quickid from quickid where idemail='" + Utils.EncodeSQL(idEmail) +"'");
			if (row != null) {
				if (row.Read()) {
					sql = "update quickid set quickid='" + Utils.EncodeSQL(txtId.Text.Trim()) + "' where idemail='" + Utils.EncodeSQL(idEmail) +"'";
				}
				// The reader is closed before Excute runs the write.
				row.Close();
			}
			if (sql.Length <= 0) {
				sql = "insert into quickid(idemail,quickid,type) values('" + Utils.EncodeSQL(idEmail) +"','" + Utils.EncodeSQL(txtId.Text.Trim()) + "'," + idType +")";
			}
			TeamMSNApp.CurrentTeam.Excute(sql);
			this.Close();
		}
	}
}
