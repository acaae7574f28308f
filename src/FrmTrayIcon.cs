/*
 * Keeps the tray icon in a background form. The icon's tooltip follows the sign-in state, and its
 * menu and double-click go to TeamMSNApp to open the main window, the register form or the exit.
 * The handle is created in the constructor, so setText can marshal calls from other threads
 * through BeginInvoke.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TeamMSN.v3.Standand
{
	/// <summary>
	/// 托盘图标窗口: a hidden form that holds the tray icon and its menu.
	/// </summary>
	public class FrmTrayIcon : System.Windows.Forms.Form
	{
		private System.Windows.Forms.NotifyIcon notifyIcon;
		private System.Windows.Forms.ContextMenu mnuTray;
		private System.Windows.Forms.MenuItem mnuOpen;
		public System.Windows.Forms.MenuItem mnuRegister;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.ComponentModel.IContainer components;

		public FrmTrayIcon() {
			InitializeComponent();
			// The handle is made now, on the main thread, so calls from other threads can Invoke.
			CreateHandle();
			// The tooltip starts as offline before any state is reported.
			switchOffline();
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmTrayIcon));
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.mnuTray = new System.Windows.Forms.ContextMenu();
			this.mnuOpen = new System.Windows.Forms.MenuItem();
			this.mnuRegister = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			// 
			// notifyIcon
			// 
			this.notifyIcon.ContextMenu = this.mnuTray;
			this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.notifyIcon.Visible = true;
			this.notifyIcon.DoubleClick += new System.EventHandler(this.mnuOpen_Click);
			// 
			// mnuTray
			// 
			this.mnuTray.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuOpen,
																					this.mnuRegister,
																					this.mnuExit});
			this.mnuOpen.Index = 0;
			this.mnuOpen.Text = "Open TeamMSN";
			this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
			this.mnuRegister.Index = 1;
			this.mnuRegister.Text = "Register";
			this.mnuRegister.Click += new System.EventHandler(this.mnuRegister_Click);
			this.mnuExit.Index = 2;
			this.mnuExit.Text = "Exit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// FrmTrayIcon
			// 
			this.ClientSize = new System.Drawing.Size(120, 40);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FrmTrayIcon";
			this.ShowInTaskbar = false;
			this.Text = "TeamMSN";
		}
		#endregion

		private delegate void TextHandler(string text);

		private void setText(string text) {
			if (InvokeRequired) {
				BeginInvoke(new TextHandler(setText), new object[]{text});
				return;
			}
			// The texts set here stay well under the 63-character limit of NotifyIcon.Text; the
			// longest, with three dots, has 23 characters.
			notifyIcon.Text = text;
		}

		public void switchOffline() {
			setText("TeamMSN - Offline");
		}

		public void switchOnline() {
			setText("TeamMSN - Online");
		}

		public void switchConnecting() {
			setText("TeamMSN - Connecting");
		}

		/// <summary>
		/// 连接动画: one more dot each step, up to three.
		/// </summary>
		public void setConnectingState(long c) {
			// c % 4 gives 0 to 3 dots, so c = 6 shows two.
			setText("TeamMSN - Connecting" + new string('.', (int)(c % 4)));
		}

		public void setIsRegisted(bool isRegisted) {
			// The tray's Register item is hidden once registered, like the Register button in the
			// main window.
			mnuRegister.Visible = !isRegisted;
		}

		public void exitApp() {
			// The icon is hidden before it is disposed, so it leaves the tray when the program
			// exits.
			notifyIcon.Visible = false;
			notifyIcon.Dispose();
		}

		private void mnuOpen_Click(object sender, System.EventArgs e) {
			TeamMSNApp.showMainWindow();
		}

		private void mnuRegister_Click(object sender, System.EventArgs e) {
			TeamMSNApp.showFrmRegister();
		}

		private void mnuExit_Click(object sender, System.EventArgs e) {
			TeamMSNApp.exitApp();
		}
	}
}
