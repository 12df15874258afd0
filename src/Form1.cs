/*
 * A tray-resident window watches the first WLAN interface and keeps it with background scanning
 * off and media streaming mode on. The constructor builds the controls and applies startup options
 * stored under the current user's registry key. getWlanInfo then opens a WLAN client handle,
 * registers a connection callback and starts a 2.5 second timer. Each timer tick, and each
 * completed connection the callback reports, reads the interface state and rewrites it when the
 * status label does not read Optimized. The Options tab saves settings to the registry and the Run
 * key, and the tray menu shows or hides the window according to the saved settings.
 */
namespace WiFiEnhancer
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.Windows.Forms;
	using Microsoft.Win32;

	/// <exclude/>
	public partial class Form1 : Form
	{
		/// <summary>
		/// Looks up the status images and tray icons by resource name; refreshStatus relies on it
		/// after construction.
		/// </summary>
		private System.ComponentModel.ComponentResourceManager resources;
		
		/// <summary>
		/// Shared by several methods, each of which opens a key into it and closes it before
		/// returning.
		/// </summary>
		RegistryKey Key;
		
		ToolTip toolTip;
		LinkLabel linkLabelHomepage;
		LinkLabel linkLabelEmail;
		
		public Form1()
		{
			// Must come first, because getWlanInfo writes to groupBoxStatus, labelStatus and
			// timerRefreshStatus.
			InitializeComponent();
			getWlanInfo();
		}
		
		/// <summary>
		/// Reads the saved options into the check boxes, builds the controls, and then applies
		/// TopMost, ShowInTaskbar and the start-hidden choice. A missing settings key makes Key
		/// null, and the swallowed exception leaves every box unchecked.
		/// </summary>
		private void InitializeComponent()
		{
			checkBoxMinimizeToTray = new System.Windows.Forms.CheckBox();
			checkBoxAlwaysOnTop = new System.Windows.Forms.CheckBox();
			checkBoxHideTaskbar = new System.Windows.Forms.CheckBox();
			checkBoxAutorun = new System.Windows.Forms.CheckBox();
			try{
			Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\WLAN Optimizer .NET", false);
			checkBoxAlwaysOnTop.Checked			= Convert.ToBoolean(Key.GetValue("AlwaysOnTop"));
			checkBoxHideTaskbar.Checked				= Convert.ToBoolean(Key.GetValue("HideTaskbarButton"));
			checkBoxMinimizeToTray.Checked			= Convert.ToBoolean(Key.GetValue("MinimizeToTray"));
			checkBoxAutorun.Checked					= Convert.ToBoolean(Key.GetValue("Autorun"));
			if(object.Equals(Key.GetValue("Autorun"), 0)){checkBoxAutorun.Checked = false;}
			Key.Close();
			}
			catch (Exception) {}
			linkLabelHomepage = new System.Windows.Forms.LinkLabel();
			linkLabelHomepage.Text =  "WLAN Optimizer .NET";
			linkLabelHomepage.Location = new System.Drawing.Point(76, 18);
			linkLabelHomepage.AutoSize = true;
			linkLabelHomepage.DisabledLinkColor = System.Drawing.Color.Red;
			linkLabelHomepage.VisitedLinkColor = System.Drawing.Color.Blue;
			linkLabelHomepage.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			linkLabelHomepage.LinkColor = System.Drawing.Color.Navy;
			linkLabelHomepage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelHomepage_Click);

			linkLabelEmail = new System.Windows.Forms.LinkLabel();
			linkLabelEmail.Text = "Feedback / Bug Report";
			linkLabelEmail.Location = new System.Drawing.Point(76, 57);
			linkLabelEmail.AutoSize = true;
			linkLabelEmail.DisabledLinkColor = System.Drawing.Color.Red;
			linkLabelEmail.VisitedLinkColor = System.Drawing.Color.Blue;
			linkLabelEmail.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			linkLabelEmail.LinkColor = System.Drawing.Color.Navy;
			linkLabelEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelEmail_Click);	


			resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			
			this.components = new System.ComponentModel.Container();
			this.menuItemShowHide = new System.Windows.Forms.MenuItem();
			this.menuItemQuit = new System.Windows.Forms.MenuItem();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.timerRefreshStatus = new System.Timers.Timer();
			this.groupBoxStartupParams = new System.Windows.Forms.GroupBox();
			this.buttonApply = new System.Windows.Forms.Button();
			this.buttonHide = new System.Windows.Forms.Button();
			this.buttonDonate = new System.Windows.Forms.Button();
			this.groupBoxStatus = new System.Windows.Forms.GroupBox();
			this.pictureBoxStatus = new System.Windows.Forms.PictureBox();
			this.labelStatus = new System.Windows.Forms.Label();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPageStatus = new System.Windows.Forms.TabPage();
			this.tabPageOptions = new System.Windows.Forms.TabPage();
			this.tabPageAbout = new System.Windows.Forms.TabPage();
			this.groupBoxVersionInfo = new System.Windows.Forms.GroupBox();
			this.pictureBoxAbout = new System.Windows.Forms.PictureBox();
			this.labelCopyright = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.timerRefreshStatus)).BeginInit();
			this.groupBoxStartupParams.SuspendLayout();
			this.groupBoxStatus.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).BeginInit();
			this.tabControl.SuspendLayout();
			this.tabPageStatus.SuspendLayout();
			this.tabPageOptions.SuspendLayout();
			this.tabPageAbout.SuspendLayout();
			this.groupBoxVersionInfo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxAbout)).BeginInit();
			this.SuspendLayout();
			// 
			// toolTip
			// 
			this.toolTip = new System.Windows.Forms.ToolTip();
			this.toolTip.AutoPopDelay = 10000;
			this.toolTip.InitialDelay = 1000;
			this.toolTip.ReshowDelay = 500;
			this.toolTip.SetToolTip(this.buttonApply, "Save and apply settings");
			this.toolTip.SetToolTip(this.buttonHide, "Minimize to tray");
			this.toolTip.SetToolTip(this.checkBoxAlwaysOnTop, "Make application window be always on top");
			this.toolTip.SetToolTip(this.checkBoxAutorun, "Run application when Windows session starts");
			this.toolTip.SetToolTip(this.checkBoxHideTaskbar, "Hide taskbar button");
			this.toolTip.SetToolTip(this.checkBoxMinimizeToTray, "Start application minimized to tray");
			this.toolTip.SetToolTip(this.buttonDonate, "Feel free to donate if WLAN Optimizer helped you");
			this.toolTip.SetToolTip(this.linkLabelEmail, "feedback@mail.example");
			this.toolTip.SetToolTip(this.linkLabelHomepage, "www.wlanoptimizer.example");
			// 
			// menuItemShowHide
			// 
			this.menuItemShowHide.Index = 1;
			this.menuItemShowHide.Text = "Show/Hide Main Window";
			this.menuItemShowHide.Click += new System.EventHandler(this.menuItemShowHide_Click);
			// 
			// menuItemQuit
			// 
			this.menuItemQuit.Index = 1;
			this.menuItemQuit.Text = "Quit";
			this.menuItemQuit.Click += new System.EventHandler(this.menuItemQuit_Click);
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.menuItemShowHide,
			this.menuItemQuit});
			// 
			// trayIcon
			// 
			this.trayIcon.ContextMenu = this.contextMenu;
			this.trayIcon.Text = "Disabled";
			this.trayIcon.Visible = true;
			this.trayIcon.DoubleClick += new System.EventHandler(this.menuItemShowHide_Click);
			this.trayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("off1")));
			// 
			// timerRefreshStatus
			// 
			this.timerRefreshStatus.Interval = 2500;
			this.timerRefreshStatus.SynchronizingObject = this;
			this.timerRefreshStatus.Elapsed += new System.Timers.ElapsedEventHandler(this.timerRefreshStatus_Elapsed);
			// 
			// groupBoxStartupParams
			// 
			this.groupBoxStartupParams.Controls.Add(this.checkBoxAutorun);
			this.groupBoxStartupParams.Controls.Add(this.checkBoxMinimizeToTray);
			this.groupBoxStartupParams.Controls.Add(this.checkBoxAlwaysOnTop);
			this.groupBoxStartupParams.Controls.Add(this.checkBoxHideTaskbar);
			this.groupBoxStartupParams.Location = new System.Drawing.Point(6, 6);
			this.groupBoxStartupParams.Name = "groupBoxStartupParams";
			this.groupBoxStartupParams.Size = new System.Drawing.Size(230, 85);
			this.groupBoxStartupParams.TabIndex = 0;
			this.groupBoxStartupParams.TabStop = false;
			this.groupBoxStartupParams.Text = "Startup Settings";
			this.groupBoxStartupParams.Enabled = true;
			// 
			// checkBoxAutorun
			// 
			this.checkBoxAutorun.AutoSize = true;
			this.checkBoxAutorun.Location = new System.Drawing.Point(6, 62);
			this.checkBoxAutorun.Name = "checkBoxAutorun";
			this.checkBoxAutorun.Size = new System.Drawing.Size(130, 17);
			this.checkBoxAutorun.TabIndex = 5;
			this.checkBoxAutorun.Text = "Start with Windows";
			this.checkBoxAutorun.UseVisualStyleBackColor = true;
			// 
			// checkBoxMinimizeToTray
			// 
			this.checkBoxMinimizeToTray.AutoSize = true;
			this.checkBoxMinimizeToTray.Location = new System.Drawing.Point(6, 46);
			this.checkBoxMinimizeToTray.Name = "checkBoxMinimizeToTray";
			this.checkBoxMinimizeToTray.Size = new System.Drawing.Size(117, 17);
			this.checkBoxMinimizeToTray.TabIndex = 3;
			this.checkBoxMinimizeToTray.Text = "Minimize to tray";
			this.checkBoxMinimizeToTray.UseVisualStyleBackColor = true;
			// 
			// checkBoxAlwaysOnTop
			// 
			this.checkBoxAlwaysOnTop.AutoSize = true;
			this.checkBoxAlwaysOnTop.Location = new System.Drawing.Point(6, 14);
			this.checkBoxAlwaysOnTop.Name = "checkBoxAlwaysOnTop";
			this.checkBoxAlwaysOnTop.Size = new System.Drawing.Size(102, 17);
			this.checkBoxAlwaysOnTop.TabIndex = 1;
			this.checkBoxAlwaysOnTop.Text = "Always on top";
			this.checkBoxAlwaysOnTop.UseVisualStyleBackColor = true;
			// 
			// checkBoxHideTaskbar
			// 
			this.checkBoxHideTaskbar.AutoSize = true;
			this.checkBoxHideTaskbar.Location = new System.Drawing.Point(6, 30);
			this.checkBoxHideTaskbar.Name = "checkBoxHideTaskbar";
			this.checkBoxHideTaskbar.Size = new System.Drawing.Size(131, 17);
			this.checkBoxHideTaskbar.TabIndex = 2;
			this.checkBoxHideTaskbar.Text = "Hide taskbar button";
			this.checkBoxHideTaskbar.UseVisualStyleBackColor = true;
			// 
			// buttonApply
			// 
			this.buttonApply.Location = new System.Drawing.Point(84, 96);
			this.buttonApply.Name = "buttonApply";
			this.buttonApply.Size = new System.Drawing.Size(75, 23);
			this.buttonApply.TabIndex = 1;
			this.buttonApply.Text = "Apply";
			this.buttonApply.UseVisualStyleBackColor = true;
			this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
			// 
			// buttonDonate
			// 
			this.buttonDonate.Location = new System.Drawing.Point(84, 96);
			this.buttonDonate.Name = "buttonDonate";
			this.buttonDonate.Size = new System.Drawing.Size(75, 23);
			this.buttonDonate.TabIndex = 1;
			this.buttonDonate.Text = "Donate";
			this.buttonDonate.UseVisualStyleBackColor = true;
			this.buttonDonate.Click += new System.EventHandler(this.buttonDonate_Click);
			// 
			// buttonHide
			// 
			this.buttonHide.Location = new System.Drawing.Point(163, 115);
			this.buttonHide.Name = "buttonHide";
			this.buttonHide.Size = new System.Drawing.Size(75, 23);
			this.buttonHide.TabIndex = 2;
			this.buttonHide.Text = "Hide";
			this.buttonHide.UseVisualStyleBackColor = true;
			this.buttonHide.Click += new System.EventHandler(this.buttonHide_Click);
			// 
			// groupBoxStatus
			// 
			this.groupBoxStatus.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.groupBoxStatus.Controls.Add(this.pictureBoxStatus);
			this.groupBoxStatus.Controls.Add(this.labelStatus);
			this.groupBoxStatus.Location = new System.Drawing.Point(6, 6);
			this.groupBoxStatus.Name = "groupBoxStatus";
			this.groupBoxStatus.Size = new System.Drawing.Size(230, 85);
			this.groupBoxStatus.TabIndex = 3;
			this.groupBoxStatus.TabStop = false;
			this.groupBoxStatus.Text = "Interface";
			// 
			// pictureBoxStatus
			// 
			this.pictureBoxStatus.Location = new System.Drawing.Point(6, 14);
			this.pictureBoxStatus.Name = "pictureBoxStatus";
			this.pictureBoxStatus.Size = new System.Drawing.Size(64, 64);
			this.pictureBoxStatus.TabIndex = 1;
			this.pictureBoxStatus.TabStop = false;
			this.pictureBoxStatus.Image = (System.Drawing.Image)resources.GetObject("off");
			// 
			// labelStatus
			// 
			this.labelStatus.AutoSize = true;
			this.labelStatus.Font = new System.Drawing.Font("Segoe UI", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelStatus.ForeColor = System.Drawing.Color.Black;
			this.labelStatus.Location = new System.Drawing.Point(76, 22);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(189, 50);
			this.labelStatus.TabIndex = 0;
			this.labelStatus.Text = "Disabled";
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.aboutToolStripMenuItem.Text = "About";
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabPageStatus);
			this.tabControl.Controls.Add(this.tabPageOptions);
			this.tabControl.Controls.Add(this.tabPageAbout);
			this.tabControl.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tabControl.Location = new System.Drawing.Point(-3, -3);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(302, 146);
			this.tabControl.TabIndex = 7;
			// 
			// tabPageStatus
			// 
			this.tabPageStatus.Controls.Add(this.groupBoxStatus);
			this.tabPageStatus.Location = new System.Drawing.Point(4, 22);
			this.tabPageStatus.Name = "tabPageStatus";
			this.tabPageStatus.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageStatus.Size = new System.Drawing.Size(294, 114);
			this.tabPageStatus.TabIndex = 0;
			this.tabPageStatus.Text = "Status";
			this.tabPageStatus.UseVisualStyleBackColor = true;
			// 
			// tabPageOptions
			// 
			this.tabPageOptions.Controls.Add(this.groupBoxStartupParams);
			this.tabPageOptions.Controls.Add(this.buttonApply);
			this.tabPageOptions.Location = new System.Drawing.Point(4, 28);
			this.tabPageOptions.Name = "tabPageOptions";
			this.tabPageOptions.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageOptions.Size = new System.Drawing.Size(294, 114);
			this.tabPageOptions.TabIndex = 1;
			this.tabPageOptions.Text = "Options";
			this.tabPageOptions.UseVisualStyleBackColor = true;
			// 
			// tabPageAbout
			// 
			this.tabPageAbout.Controls.Add(this.groupBoxVersionInfo);
			this.tabPageAbout.Controls.Add(this.buttonDonate);
			this.tabPageAbout.Location = new System.Drawing.Point(4, 28);
			this.tabPageAbout.Name = "tabPageAbout";
			this.tabPageAbout.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageAbout.Size = new System.Drawing.Size(294, 114);
			this.tabPageAbout.TabIndex = 2;
			this.tabPageAbout.Text = "About";
			this.tabPageAbout.UseVisualStyleBackColor = true;
			// 
			// groupBoxVersionInfo
			// 
			this.groupBoxVersionInfo.Controls.Add(this.pictureBoxAbout);
			this.groupBoxVersionInfo.Controls.Add(this.labelCopyright);
			this.groupBoxVersionInfo.Controls.Add(this.labelVersion);
			this.groupBoxVersionInfo.Controls.Add(this.linkLabelHomepage);
			this.groupBoxVersionInfo.Controls.Add(this.linkLabelEmail);
			this.groupBoxVersionInfo.Controls.Add(this.linkLabelHomepage);
			this.groupBoxVersionInfo.Location = new System.Drawing.Point(6, 6);
			this.groupBoxVersionInfo.Name = "groupBoxVersionInfo";
			this.groupBoxVersionInfo.Size = new System.Drawing.Size(230, 85);
			this.groupBoxVersionInfo.TabIndex = 1;
			this.groupBoxVersionInfo.TabStop = false;
			this.groupBoxVersionInfo.Text = "Version Info";
			// 
			// pictureBoxAbout
			// 
			this.pictureBoxAbout.Location = new System.Drawing.Point(6, 14);
			this.pictureBoxAbout.Name = "pictureBoxAbout";
			this.pictureBoxAbout.Size = new System.Drawing.Size(64, 64);
			this.pictureBoxAbout.TabIndex = 4;
			this.pictureBoxAbout.TabStop = false;
			this.pictureBoxAbout.Image = (System.Drawing.Image)resources.GetObject("blue");
			// 
			// labelCopyright
			// 
			this.labelCopyright.AutoSize = true;
			this.labelCopyright.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelCopyright.Location = new System.Drawing.Point(76, 44);
			this.labelCopyright.Name = "labelCopyright";
			this.labelCopyright.Size = new System.Drawing.Size(144, 13);
			this.labelCopyright.TabIndex = 3;
			this.labelCopyright.Text = "© 2007 John Sample";
			// 
			// labelVersion
			// 
			this.labelVersion.AutoSize = true;
			this.labelVersion.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelVersion.Location = new System.Drawing.Point(76, 31);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(54, 13);
			this.labelVersion.TabIndex = 1;
			this.labelVersion.Text = "0.10 Alpha";
			
			if (checkBoxAlwaysOnTop.Checked) 
			{
				this.TopMost = true;
			}
			else {
				this.TopMost = false;
			}		
			this.ShowInTaskbar = !checkBoxHideTaskbar.Checked;
			
			if (checkBoxMinimizeToTray.Checked)
			{
				Hide();
				this.TopMost = false;
				Visible = false;
				WindowState = FormWindowState.Minimized;
			}
			else {
				Show();
			}
			this.ClientSize = new System.Drawing.Size(244, 141);
			
			this.Controls.Add(this.buttonHide);
			this.Controls.Add(this.tabControl);
			
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "WLAN Optimizer .NET";
			this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("blue1")));
			((System.ComponentModel.ISupportInitialize)(this.timerRefreshStatus)).EndInit();
			this.groupBoxStartupParams.ResumeLayout(false);
			this.groupBoxStartupParams.PerformLayout();
			this.groupBoxStatus.ResumeLayout(false);
			this.groupBoxStatus.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).EndInit();
			this.tabControl.ResumeLayout(false);
			this.tabPageStatus.ResumeLayout(false);
			this.tabPageOptions.ResumeLayout(false);
			this.tabPageAbout.ResumeLayout(false);
			this.groupBoxVersionInfo.ResumeLayout(false);
			this.groupBoxVersionInfo.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxAbout)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void timerRefreshStatus_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// refreshStatus runs before SetStatus, so a fix made on this tick shows in the label
			// on the next tick, 2500 ms later.
			refreshStatus();
			// The label text set by refreshStatus acts as the optimized flag.
			if(!(labelStatus.Text.Equals("Optimized")))
			{
				SetStatus(0);
			}
		}		

		/// <summary>
		/// Kept in a field so the delegate handed to native code stays reachable and is not
		/// garbage-collected while registered.
		/// </summary>
		Module1.WLAN_NOTIFICATION_CALLBACK connectionNotify;

		private unsafe void getWlanInfo()
		{
			uint negotiatedVersion, previousSource;
			Module1.WlanOpenHandle(Module1.WLAN_CLIENT_VERSION_VISTA, IntPtr.Zero, out negotiatedVersion, out Module1.ClientHandle);
			Module1.WlanEnumInterfaces(Module1.ClientHandle, IntPtr.Zero, out Module1.pInterfaceInfoList);
			// With no interface, the method returns before registering or starting the timer, so
			// the status never leaves Disabled.
			if (Module1.pInterfaceInfoList == null || Module1.pInterfaceInfoList->dwNumberOfItems == 0)
			{
				return;
			}
			// InterfaceInfo is the first entry of the list, so only interface 0 is shown and
			// managed.
			this.groupBoxStatus.Text = new string(Module1.pInterfaceInfoList->InterfaceInfo.strInterfaceDescription);
			connectionNotify = new Module1.WLAN_NOTIFICATION_CALLBACK(this.wlanNotification);
			// Zero is the success code, and unload checks this flag before freeing the list.
			Module1.RegisteredForConnectionNotify = Module1.WlanRegisterNotification(Module1.ClientHandle, Module1.WLAN_NOTIFICATION_SOURCE_ACM, true, connectionNotify, IntPtr.Zero, IntPtr.Zero, out previousSource) == 0;
			refreshStatus();
			// A hidden start has no handle yet; without one the timer would run Elapsed on a pool thread.
			if (!IsHandleCreated) {CreateHandle();}
			this.timerRefreshStatus.Start();
		}

		private void wlanNotification(ref Module1.WLAN_NOTIFICATION_DATA notificationData, IntPtr context)
		{
			// Runs on a thread owned by the WLAN service; only completed connections from the ACM
			// source are acted on.
			if (notificationData.NotificationSource == Module1.WLAN_NOTIFICATION_SOURCE_ACM && notificationData.NotificationCode == Module1.wlan_notification_acm_connection_complete)
			{
				// BeginInvoke moves the work to the UI thread, where it runs the same check as a
				// timer tick but without waiting for the interval.
				BeginInvoke(new MethodInvoker(delegate { timerRefreshStatus_Elapsed(this, null); }));
			}
		}

		/// <summary>
		/// Returns the BOOL that interface 0 holds for the opcode, or -1 when it can't be read.
		/// </summary>
		private unsafe int queryInterface(Module1.WLAN_INTF_OPCODE opCode)
		{
			uint dataSize;
			int* pData;
			int valueType, value = -1;
			// A zero result means pData points to memory allocated by the WLAN API, which is read
			// once and then freed.
			if (Module1.WlanQueryInterface(Module1.ClientHandle, ref Module1.pInterfaceInfoList->InterfaceInfo.InterfaceGuid, opCode, IntPtr.Zero, out dataSize, out pData, out valueType) == 0)
			{
				value = *pData;
				Module1.WlanFreeMemory(pData);
			}
			return value;
		}

		private void refreshStatus()
		{
			// Both conditions must hold; -1 from a failed query counts as not optimized. With && a
			// background scan value of 1 skips the streaming query.
			bool optimized = queryInterface(Module1.WLAN_INTF_OPCODE.wlan_intf_opcode_background_scan_enabled) == 0
				&& queryInterface(Module1.WLAN_INTF_OPCODE.wlan_intf_opcode_media_streaming_mode) == 1;
			string picture = optimized ? "blue" : "off";
			labelStatus.Text = optimized ? "Optimized" : "Disabled";
			trayIcon.Text = labelStatus.Text;
			pictureBoxStatus.Image = (System.Drawing.Image)resources.GetObject(picture);
			// Tray icon names are the image name plus "1", for example "blue" gives "blue1".
			trayIcon.Icon = (System.Drawing.Icon)resources.GetObject(picture + "1");
		}

		/// <summary>
		/// Optimizes the interface: background scan off, streaming mode on.
		/// </summary>
		private unsafe void SetStatus(int index)
		{
			// Pointer arithmetic over the list's inline array; index 0 is the same interface that
			// queryInterface reads.
			Guid interfaceGuid = (&Module1.pInterfaceInfoList->InterfaceInfo)[index].InterfaceGuid;
			int backgroundScan = 0, streamingMode = 1;
			Module1.WlanSetInterface(Module1.ClientHandle, ref interfaceGuid, Module1.WLAN_INTF_OPCODE.wlan_intf_opcode_background_scan_enabled, sizeof(int), ref backgroundScan, IntPtr.Zero);
			Module1.WlanSetInterface(Module1.ClientHandle, ref interfaceGuid, Module1.WLAN_INTF_OPCODE.wlan_intf_opcode_media_streaming_mode, sizeof(int), ref streamingMode, IntPtr.Zero);
		}

		private void buttonApply_Click(object sender, System.EventArgs e)
		{
			if (checkBoxAlwaysOnTop.Checked) {this.TopMost = true;}
			else {this.TopMost = false;}		

			if (checkBoxHideTaskbar.Checked) {this.ShowInTaskbar = false;}
			else {this.ShowInTaskbar = true;}

			if (checkBoxMinimizeToTray.Checked) {Hide();}
			else {Show();}	
			
			// Settings are written as DWords, so true and false become 1 and 0, which
			// InitializeComponent reads back with Convert.ToBoolean.
			Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software", true);
			RegistryKey settingsKey = Key.CreateSubKey("WLAN Optimizer .NET");
			settingsKey.SetValue("AlwaysOnTop", checkBoxAlwaysOnTop.Checked, RegistryValueKind.DWord);
			settingsKey.SetValue("HideTaskbarButton", checkBoxHideTaskbar.Checked, RegistryValueKind.DWord);
			settingsKey.SetValue("MinimizeToTray", checkBoxMinimizeToTray.Checked, RegistryValueKind.DWord);
			// Written as false first and then overwritten with 1 when the box is checked.
			settingsKey.SetValue("Autorun", false, RegistryValueKind.DWord);
			if (checkBoxAutorun.Checked) {settingsKey.SetValue("Autorun", 1, RegistryValueKind.DWord);}
			settingsKey.Close();
			Key.Close();
			
			Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
			if (checkBoxAutorun.Checked) {	Key.SetValue("WLAN Optimizer", Application.ExecutablePath);}
			else {Key.DeleteValue("WLAN Optimizer", false);}
			Key.Close();
			
		}

		private void menuItemQuit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void menuItemShowHide_Click(object sender, System.EventArgs e)
		{
			// Reads the saved registry values, not the check boxes, so changes that were never
			// applied have no effect here. A missing key is created, which leaves all three values
			// absent and therefore false.
			Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\WLAN Optimizer .NET", false);
			if (Key == null)
			{
				Key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\WLAN Optimizer .NET");
			}
			ShowInTaskbar = Convert.ToBoolean(Key.GetValue("HideTaskbarButton")) == false;

			// A Normal window is hidden and minimized; any other state is shown and restored.
			if (WindowState == FormWindowState.Normal)
			{
				if (Convert.ToBoolean(Key.GetValue("MinimizeToTray"))){this.TopMost = false;}
				Hide();
				WindowState = FormWindowState.Minimized;
			}
			else
			{
				if (Convert.ToBoolean(Key.GetValue("AlwaysOnTop"))){this.TopMost = true;}
				Show();
				WindowState = FormWindowState.Normal;
			}
			Key.Close();
		}

		private void buttonHide_Click(object sender, System.EventArgs e)
		{
			Hide();
			WindowState = FormWindowState.Minimized;
		}

		private void buttonDonate_Click(object sender, System.EventArgs e)
		{
			try 
			{
				Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_xclick&business=feedback%40mail%2eexample&item_name=WLAN%20Optimizer&no_shipping=0&no_note=1&tax=0&currency_code=EUR&lc=DE&bn=PP%2dDonationsBF&charset=UTF%2d8");
			}
			catch (Exception) 
			{
				MessageBox.Show(this, "Unable to open donation URL.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void linkLabelHomepage_Click(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try 
			{
				Process.Start("http://www.wlanoptimizer.example");
			}
			catch (Exception) 
			{
				MessageBox.Show(this, "Unable to open www.wlanoptimizer.example",  "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void linkLabelEmail_Click(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try 
			{
				Process.Start("mailto:feedback@mail.example");
			}
			catch (Exception) 
			{
				MessageBox.Show(this, "Unable to open Email client.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}		
		}
		
		private unsafe void unload()
		{
			// The interface list is freed only when notification registration succeeded.
			if (Module1.RegisteredForConnectionNotify)
			{
				Module1.WlanFreeMemory(Module1.pInterfaceInfoList);
			}
			if(components != null)
			{
				// The container owns trayIcon, so disposing it removes the icon from the tray.
				components.Dispose();
			}
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				// The finally block makes the base form dispose even if unload throws.
				try{unload();}
				finally
				{
					base.Dispose(disposing);
				}
			}
			else
			{
				base.Dispose(disposing);
			}
		}
		
		private System.Windows.Forms.NotifyIcon trayIcon;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem menuItemQuit;
		private System.Windows.Forms.MenuItem menuItemShowHide;
		private System.Windows.Forms.CheckBox checkBoxMinimizeToTray;
		private System.Windows.Forms.CheckBox checkBoxAlwaysOnTop;
		private System.Windows.Forms.GroupBox groupBoxStartupParams;
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.CheckBox checkBoxHideTaskbar;
		private System.Windows.Forms.CheckBox checkBoxAutorun;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonHide;
		private System.Windows.Forms.Button buttonDonate;
		private System.Windows.Forms.GroupBox groupBoxStatus;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPageStatus;
		private System.Windows.Forms.TabPage tabPageOptions;
		private System.Windows.Forms.TabPage tabPageAbout;
		private System.Windows.Forms.GroupBox groupBoxVersionInfo;
		private System.Windows.Forms.Label labelVersion;
		private System.Timers.Timer timerRefreshStatus;
		private System.Windows.Forms.Label labelCopyright;
		private System.Windows.Forms.PictureBox pictureBoxStatus;
		private System.Windows.Forms.PictureBox pictureBoxAbout;
		
	}
}
