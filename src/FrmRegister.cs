/*
 * A fixed dialog that shows how much of the trial is left and takes a register ID and code. It
 * closes on OK only once TeamMSNApp.checkRegCode accepts the pair. Each time it becomes visible,
 * its text is refreshed from TeamMSNApp.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TeamMSN.v3.Standand
{
	/// <summary>
	/// 注册窗口: the trial's days and end, and the register ID and code.
	/// </summary>
	public class FrmRegister : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblTrial;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtRegisterId;
		private System.Windows.Forms.TextBox txtRegisterCode;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btCancel;
		private System.ComponentModel.Container components = null;

		public FrmRegister() {
			InitializeComponent();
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
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmRegister));
			this.lblTrial = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtRegisterId = new System.Windows.Forms.TextBox();
			this.txtRegisterCode = new System.Windows.Forms.TextBox();
			this.btOK = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblTrial
			// 
			this.lblTrial.Location = new System.Drawing.Point(8, 8);
			this.lblTrial.Name = "lblTrial";
			this.lblTrial.Size = new System.Drawing.Size(328, 32);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 17);
			this.label1.Text = "Register ID :";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 76);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 17);
			this.label2.Text = "Register Code :";
			// 
			// txtRegisterId
			// 
			this.txtRegisterId.Location = new System.Drawing.Point(104, 46);
			this.txtRegisterId.MaxLength = 16;
			this.txtRegisterId.Name = "txtRegisterId";
			this.txtRegisterId.Size = new System.Drawing.Size(232, 21);
			this.txtRegisterId.TabIndex = 1;
			// 
			// txtRegisterCode
			// 
			this.txtRegisterCode.Location = new System.Drawing.Point(104, 74);
			this.txtRegisterCode.Name = "txtRegisterCode";
			this.txtRegisterCode.Size = new System.Drawing.Size(232, 21);
			this.txtRegisterCode.TabIndex = 2;
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(184, 108);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(72, 24);
			this.btOK.TabIndex = 3;
			this.btOK.Text = "OK";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// btCancel
			// 
			this.btCancel.Location = new System.Drawing.Point(264, 108);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(72, 24);
			this.btCancel.TabIndex = 4;
			this.btCancel.Text = "Cancel";
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// FrmRegister
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(344, 140);
			this.Controls.Add(this.lblTrial);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtRegisterId);
			this.Controls.Add(this.txtRegisterCode);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.btCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmRegister";
			this.Text = "Register TeamMSN";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The trial's state is shown afresh each time the form opens.
		/// </summary>
		protected override void OnVisibleChanged(System.EventArgs e) {
			if (this.Visible) {
				lblTrial.Text = "Trial: " + TeamMSNApp.availableDay + " day(s) left, ends on " + TeamMSNApp.createDate.ToShortDateString() + ".";
				// The saved register ID is filled in again and the code is cleared, so a reopened
				// form never shows the last code typed.
				txtRegisterId.Text = TeamMSNApp.RegisterId.Trim();
				txtRegisterCode.Text = "";
			}
			base.OnVisibleChanged(e);
		}

		private void btOK_Click(object sender, System.EventArgs e) {
			// The ID is passed as typed and only the code is trimmed. When the check fails, the
			// form stays open with the code box focused.
			if (!TeamMSNApp.checkRegCode(txtRegisterId.Text, txtRegisterCode.Text.Trim())) {
				Utils.MsgBox(this, "The register code is not valid for this register ID.");
				txtRegisterCode.Focus();
				return;
			}
			this.Close();
		}

		private void btCancel_Click(object sender, System.EventArgs e) {
			this.Close();
		}
	}
}
