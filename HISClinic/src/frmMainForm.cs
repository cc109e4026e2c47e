/*
 * Hosts the outpatient main window: on load it hides itself behind a modal login, then reads the
 * role from the first row of the cached t_User table and applies that role's UI. The designer code
 * builds three role sets of menu, toolbar and status bar and puts all bars on the form; each role
 * switch removes the other bars and merges the role menu, the admin switch menu for
 * administrators, and the System menu into one displayed menu. The work toolbar buttons and menu
 * items open modal forms that are disposed on return. Doctor and administrator logins start
 * background threads that fill shared medicine, usage, disease and doctor cache entries. A single
 * updater is created in the constructor, started after the first login, controlled from the System
 * menu and stopped when the window closes, just before the process exits.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using HISClinic.UIProcess;
using HISClinic.DataModel;

namespace HISClinic
{
	/// <summary>
	/// Main window whose menu, toolbar and status bar are rebuilt after each login to match the
	/// user's role.
	/// </summary>
	public class frmMainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The three role sets (prescription, registration, bill) each pair a MainMenu with a
		/// toolbar and a status bar; these MainMenus are never set on the form themselves and serve
		/// only as sources merged into DisplayMainMenu.
		/// </summary>
		private System.Windows.Forms.MainMenu PrescriptionMainMenu;
		private System.Windows.Forms.ToolBar tlbPrescriptionTop;
		private System.Windows.Forms.ToolBarButton btnPrescription;
		private System.Windows.Forms.StatusBar staPrescriptionBottom;
		private System.Windows.Forms.MainMenu RegistrationMainMenu;
		private System.Windows.Forms.ToolBarButton btnRegistration;
		private System.Windows.Forms.ToolBarButton btnPatientNew;
		private System.Windows.Forms.ToolBarButton btnPatientEdit;
		private System.Windows.Forms.ToolBar tlbRegistrationTop;
		private System.Windows.Forms.StatusBar staRegistrationBottom;
		private System.Windows.Forms.MainMenu BillOfPrescriptionMainMenu;
		private System.Windows.Forms.ToolBar tlbBillOfPrescriptionTop;
		private System.Windows.Forms.ToolBarButton btnBillOfPrescription;
		private System.Windows.Forms.StatusBar staBillOfPrescriptionBottom;
		private System.Windows.Forms.MenuItem mnuPrescription;
		private System.Windows.Forms.MenuItem mitmPrescription;
		private System.Windows.Forms.MenuItem mnuRegistration;
		private System.Windows.Forms.MenuItem mitmRegistration;
		private System.Windows.Forms.MenuItem mitmPatientNew;
		private System.Windows.Forms.MenuItem mitmPatientEdit;
		private System.Windows.Forms.MenuItem mitmBillOfPrescritption;
		private System.Windows.Forms.MenuItem mnuBillOfPrescription;
		private System.Windows.Forms.MenuItem mitmBillOfPrescription;
		private System.Windows.Forms.MenuItem mitmS1;
		private System.Windows.Forms.StatusBarPanel pnlDoctorName;
		private System.Windows.Forms.StatusBarPanel pnlDepartmentName;
		private System.Windows.Forms.StatusBarPanel pnlCashierName;
		private System.Windows.Forms.StatusBarPanel p31;
		private System.Windows.Forms.StatusBarPanel p32;
		private System.Windows.Forms.StatusBarPanel p33;
		private System.Windows.Forms.StatusBarPanel p11;
		private System.Windows.Forms.StatusBarPanel pnlRegistrarName;
		private System.Windows.Forms.StatusBarPanel p13;
		private System.Windows.Forms.StatusBarPanel p21;
		private System.Windows.Forms.StatusBarPanel p22;		
		private System.Windows.Forms.MainMenu AdministratorMainMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem mitmShowRegistrarUI;
		private System.Windows.Forms.MenuItem mitmShowDoctorUI;
		private System.Windows.Forms.MenuItem mitmShowCashierUI;
		private System.Windows.Forms.MenuItem mitmReLogin;
		private System.Windows.Forms.MenuItem mitmQuit;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MainMenu SystemMainmenu;
		private System.Windows.Forms.MenuItem mnuSystem;
		/// <summary>
		/// DisplayMainMenu is the only menu ever assigned to this.Menu; ShowRegistrarUI,
		/// ShowDoctorUI and ShowCashierUI each clear it and merge the chosen source menus into it
		/// again.
		/// </summary>
		private System.Windows.Forms.MainMenu DisplayMainMenu;

		/// <summary>
		/// Created once in the constructor and kept for the form's lifetime; the load handler, the
		/// System menu handlers and the Closed handler all act on this one instance.
		/// </summary>
		private SelfUpdater updater;
		private System.Windows.Forms.MenuItem mnuSetInterval;
		private System.Windows.Forms.MenuItem mnuStartUpdate;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.ImageList imgList;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.MenuItem mnuLog;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.ComponentModel.IContainer components;

		public frmMainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The updater shows its message boxes over this form and reports run-state changes
			// through UpdateMenuState.
			updater = new SelfUpdater();
			updater.MsgBoxOwner = this;
			updater.UpdaterStateCallBack = new UpdaterCallBackHandle(UpdateMenuState); 

			
		}
		#region update_func
		private void ReStartUpdate()
		{
			updater.ReStartUpdate();
		}

		/// <summary>
		/// 会在关闭窗口的事件函数调用到
		/// </summary>
		private void StopUpdater()
		{
			if ( updater != null  )
				updater.StopUpdate();
		}			
		#endregion

		/// <summary>
		/// updater状态变化时用到的委托，更新菜单文字
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void UpdateMenuState( object sender , UpdaterArgs args)
		{
			// Keeping this text in step with the updater matters because mnuStartUpdate_Click
			// decides between stopping and restarting by comparing this exact string.
			if ( args.IsRunning )
				mnuStartUpdate.Text = "停止更新";
			else
				mnuStartUpdate.Text = "开始更新";
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// imgList was created with this.components as its container, so disposing components
			// also releases the image list.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMainForm));
			this.PrescriptionMainMenu = new System.Windows.Forms.MainMenu();
			this.mnuPrescription = new System.Windows.Forms.MenuItem();
			this.mitmPrescription = new System.Windows.Forms.MenuItem();
			this.tlbPrescriptionTop = new System.Windows.Forms.ToolBar();
			this.btnPrescription = new System.Windows.Forms.ToolBarButton();
			this.imgList = new System.Windows.Forms.ImageList(this.components);
			this.staPrescriptionBottom = new System.Windows.Forms.StatusBar();
			this.p31 = new System.Windows.Forms.StatusBarPanel();
			this.pnlDoctorName = new System.Windows.Forms.StatusBarPanel();
			this.p32 = new System.Windows.Forms.StatusBarPanel();
			this.pnlDepartmentName = new System.Windows.Forms.StatusBarPanel();
			this.p33 = new System.Windows.Forms.StatusBarPanel();
			this.RegistrationMainMenu = new System.Windows.Forms.MainMenu();
			this.mnuRegistration = new System.Windows.Forms.MenuItem();
			this.mitmRegistration = new System.Windows.Forms.MenuItem();
			this.mitmS1 = new System.Windows.Forms.MenuItem();
			this.mitmPatientNew = new System.Windows.Forms.MenuItem();
			this.mitmPatientEdit = new System.Windows.Forms.MenuItem();
			this.tlbRegistrationTop = new System.Windows.Forms.ToolBar();
			this.btnRegistration = new System.Windows.Forms.ToolBarButton();
			this.btnPatientNew = new System.Windows.Forms.ToolBarButton();
			this.btnPatientEdit = new System.Windows.Forms.ToolBarButton();
			this.staRegistrationBottom = new System.Windows.Forms.StatusBar();
			this.p11 = new System.Windows.Forms.StatusBarPanel();
			this.pnlRegistrarName = new System.Windows.Forms.StatusBarPanel();
			this.p13 = new System.Windows.Forms.StatusBarPanel();
			this.BillOfPrescriptionMainMenu = new System.Windows.Forms.MainMenu();
			this.mnuBillOfPrescription = new System.Windows.Forms.MenuItem();
			this.mitmBillOfPrescription = new System.Windows.Forms.MenuItem();
			this.mitmBillOfPrescritption = new System.Windows.Forms.MenuItem();
			this.tlbBillOfPrescriptionTop = new System.Windows.Forms.ToolBar();
			this.btnBillOfPrescription = new System.Windows.Forms.ToolBarButton();
			this.staBillOfPrescriptionBottom = new System.Windows.Forms.StatusBar();
			this.p21 = new System.Windows.Forms.StatusBarPanel();
			this.pnlCashierName = new System.Windows.Forms.StatusBarPanel();
			this.p22 = new System.Windows.Forms.StatusBarPanel();
			this.AdministratorMainMenu = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mitmShowRegistrarUI = new System.Windows.Forms.MenuItem();
			this.mitmShowDoctorUI = new System.Windows.Forms.MenuItem();
			this.mitmShowCashierUI = new System.Windows.Forms.MenuItem();
			this.SystemMainmenu = new System.Windows.Forms.MainMenu();
			this.mnuSystem = new System.Windows.Forms.MenuItem();
			this.mitmReLogin = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.mnuSetInterval = new System.Windows.Forms.MenuItem();
			this.mnuLog = new System.Windows.Forms.MenuItem();
			this.mnuStartUpdate = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.mitmQuit = new System.Windows.Forms.MenuItem();
			this.DisplayMainMenu = new System.Windows.Forms.MainMenu();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.p31.BeginInit();
			this.pnlDoctorName.BeginInit();
			this.p32.BeginInit();
			this.pnlDepartmentName.BeginInit();
			this.p33.BeginInit();
			this.p11.BeginInit();
			this.pnlRegistrarName.BeginInit();
			this.p13.BeginInit();
			this.p21.BeginInit();
			this.pnlCashierName.BeginInit();
			this.p22.BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// PrescriptionMainMenu
			// 
			this.PrescriptionMainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.mnuPrescription});
			// 
			// mnuPrescription
			// 
			this.mnuPrescription.Index = 0;
			this.mnuPrescription.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.mitmPrescription});
			this.mnuPrescription.Text = "[&C].门诊就诊";
			this.mnuPrescription.Click += new System.EventHandler(this.mnuPrescription_Click);
			// 
			// mitmPrescription
			// 
			this.mitmPrescription.Index = 0;
			this.mitmPrescription.Text = "就诊(&P)";
			this.mitmPrescription.Click += new System.EventHandler(this.mitmPrescription_Click);
			// 
			// tlbPrescriptionTop
			// 
			this.tlbPrescriptionTop.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tlbPrescriptionTop.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																								  this.btnPrescription});
			this.tlbPrescriptionTop.ButtonSize = new System.Drawing.Size(55, 35);
			this.tlbPrescriptionTop.Divider = false;
			this.tlbPrescriptionTop.DropDownArrows = true;
			this.tlbPrescriptionTop.ImageList = this.imgList;
			this.tlbPrescriptionTop.Location = new System.Drawing.Point(0, 0);
			this.tlbPrescriptionTop.Name = "tlbPrescriptionTop";
			this.tlbPrescriptionTop.ShowToolTips = true;
			this.tlbPrescriptionTop.Size = new System.Drawing.Size(635, 42);
			this.tlbPrescriptionTop.TabIndex = 6;
			this.tlbPrescriptionTop.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.tlbPrescriptionTop.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tlbPrescriptionTop_ButtonClick);
			// 
			// btnPrescription
			// 
			this.btnPrescription.ImageIndex = 4;
			this.btnPrescription.Text = "门诊就诊";
			this.btnPrescription.ToolTipText = "门诊就诊";
			// 
			// imgList
			// 
			this.imgList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imgList.ImageSize = new System.Drawing.Size(32, 32);
			this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
			this.imgList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// staPrescriptionBottom
			// 
			this.staPrescriptionBottom.Location = new System.Drawing.Point(0, 403);
			this.staPrescriptionBottom.Name = "staPrescriptionBottom";
			this.staPrescriptionBottom.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																									 this.p31,
																									 this.pnlDoctorName,
																									 this.p32,
																									 this.pnlDepartmentName,
																									 this.p33});
			this.staPrescriptionBottom.ShowPanels = true;
			this.staPrescriptionBottom.Size = new System.Drawing.Size(635, 22);
			this.staPrescriptionBottom.TabIndex = 7;
			// 
			// p31
			// 
			this.p31.Alignment = System.Windows.Forms.HorizontalAlignment.Right;
			this.p31.Text = "当前用户：";
			// 
			// p32
			// 
			this.p32.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.p32.Text = "所属部门：";
			// 
			// p33
			// 
			this.p33.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.p33.Width = 219;
			// 
			// RegistrationMainMenu
			// 
			this.RegistrationMainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.mnuRegistration});
			// 
			// mnuRegistration
			// 
			this.mnuRegistration.Index = 0;
			this.mnuRegistration.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.mitmRegistration,
																							 this.mitmS1,
																							 this.mitmPatientNew,
																							 this.mitmPatientEdit});
			this.mnuRegistration.Text = "[&C].门诊挂号";
			// 
			// mitmRegistration
			// 
			this.mitmRegistration.Index = 0;
			this.mitmRegistration.Text = "挂号(&R)";
			this.mitmRegistration.Click += new System.EventHandler(this.mitmRegistration_Click);
			// 
			// mitmS1
			// 
			this.mitmS1.Index = 1;
			this.mitmS1.Text = "-";
			// 
			// mitmPatientNew
			// 
			this.mitmPatientNew.Index = 2;
			this.mitmPatientNew.Text = "注册病人信息(&N)";
			this.mitmPatientNew.Click += new System.EventHandler(this.mitmPatientNew_Click);
			// 
			// mitmPatientEdit
			// 
			this.mitmPatientEdit.Index = 3;
			this.mitmPatientEdit.Text = "修改病人信息(&E) ";
			this.mitmPatientEdit.Click += new System.EventHandler(this.mitmPatientEdit_Click);
			// 
			// tlbRegistrationTop
			// 
			this.tlbRegistrationTop.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tlbRegistrationTop.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																								   this.btnRegistration,
																								   this.btnPatientNew,
																								   this.btnPatientEdit});
			this.tlbRegistrationTop.ButtonSize = new System.Drawing.Size(100, 35);
			this.tlbRegistrationTop.Divider = false;
			this.tlbRegistrationTop.DropDownArrows = true;
			this.tlbRegistrationTop.ImageList = this.imgList;
			this.tlbRegistrationTop.Location = new System.Drawing.Point(0, 42);
			this.tlbRegistrationTop.Name = "tlbRegistrationTop";
			this.tlbRegistrationTop.ShowToolTips = true;
			this.tlbRegistrationTop.Size = new System.Drawing.Size(635, 42);
			this.tlbRegistrationTop.TabIndex = 9;
			this.tlbRegistrationTop.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.tlbRegistrationTop.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tlbRegistrationTop_ButtonClick);
			// 
			// btnRegistration
			// 
			this.btnRegistration.ImageIndex = 0;
			this.btnRegistration.Text = "门诊挂号";
			this.btnRegistration.ToolTipText = "门诊挂号";
			// 
			// btnPatientNew
			// 
			this.btnPatientNew.ImageIndex = 1;
			this.btnPatientNew.Text = "注册病人";
			this.btnPatientNew.ToolTipText = "注册病人信息";
			// 
			// btnPatientEdit
			// 
			this.btnPatientEdit.ImageIndex = 5;
			this.btnPatientEdit.Text = "修改病人";
			this.btnPatientEdit.ToolTipText = "修改病人信息";
			// 
			// staRegistrationBottom
			// 
			this.staRegistrationBottom.Location = new System.Drawing.Point(0, 380);
			this.staRegistrationBottom.Name = "staRegistrationBottom";
			this.staRegistrationBottom.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																									 this.p11,
																									 this.pnlRegistrarName,
																									 this.p13});
			this.staRegistrationBottom.ShowPanels = true;
			this.staRegistrationBottom.Size = new System.Drawing.Size(635, 23);
			this.staRegistrationBottom.TabIndex = 10;
			// 
			// p11
			// 
			this.p11.Alignment = System.Windows.Forms.HorizontalAlignment.Right;
			this.p11.Text = "当前用户：";
			// 
			// p13
			// 
			this.p13.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.p13.Width = 419;
			// 
			// BillOfPrescriptionMainMenu
			// 
			this.BillOfPrescriptionMainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																									   this.mnuBillOfPrescription});
			// 
			// mnuBillOfPrescription
			// 
			this.mnuBillOfPrescription.Index = 0;
			this.mnuBillOfPrescription.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								   this.mitmBillOfPrescription});
			this.mnuBillOfPrescription.Text = "[&C].门诊收费";
			// 
			// mitmBillOfPrescription
			// 
			this.mitmBillOfPrescription.Index = 0;
			this.mitmBillOfPrescription.Text = "收费(&B)";
			this.mitmBillOfPrescription.Click += new System.EventHandler(this.mitmBillOfPrescription_Click);
			// 
			// mitmBillOfPrescritption
			// 
			this.mitmBillOfPrescritption.Index = -1;
			this.mitmBillOfPrescritption.Text = "收费(&B)";
			// 
			// tlbBillOfPrescriptionTop
			// 
			this.tlbBillOfPrescriptionTop.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tlbBillOfPrescriptionTop.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																										this.btnBillOfPrescription});
			this.tlbBillOfPrescriptionTop.Divider = false;
			this.tlbBillOfPrescriptionTop.DropDownArrows = true;
			this.tlbBillOfPrescriptionTop.ImageList = this.imgList;
			this.tlbBillOfPrescriptionTop.Location = new System.Drawing.Point(0, 84);
			this.tlbBillOfPrescriptionTop.Name = "tlbBillOfPrescriptionTop";
			this.tlbBillOfPrescriptionTop.ShowToolTips = true;
			this.tlbBillOfPrescriptionTop.Size = new System.Drawing.Size(635, 42);
			this.tlbBillOfPrescriptionTop.TabIndex = 11;
			this.tlbBillOfPrescriptionTop.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.tlbBillOfPrescriptionTop.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tlbBillOfPrescriptionTop_ButtonClick);
			// 
			// btnBillOfPrescription
			// 
			this.btnBillOfPrescription.ImageIndex = 2;
			this.btnBillOfPrescription.Text = "门诊收费";
			// 
			// staBillOfPrescriptionBottom
			// 
			this.staBillOfPrescriptionBottom.Location = new System.Drawing.Point(0, 359);
			this.staBillOfPrescriptionBottom.Name = "staBillOfPrescriptionBottom";
			this.staBillOfPrescriptionBottom.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																											this.p21,
																											this.pnlCashierName,
																											this.p22});
			this.staBillOfPrescriptionBottom.ShowPanels = true;
			this.staBillOfPrescriptionBottom.Size = new System.Drawing.Size(635, 21);
			this.staBillOfPrescriptionBottom.TabIndex = 12;
			// 
			// p21
			// 
			this.p21.Alignment = System.Windows.Forms.HorizontalAlignment.Right;
			this.p21.Text = "当前用户：";
			// 
			// p22
			// 
			this.p22.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.p22.Width = 419;
			// 
			// AdministratorMainMenu
			// 
			this.AdministratorMainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.menuItem1});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mitmShowRegistrarUI,
																					  this.mitmShowDoctorUI,
																					  this.mitmShowCashierUI});
			this.menuItem1.Text = "[&T].切换";
			// 
			// mitmShowRegistrarUI
			// 
			this.mitmShowRegistrarUI.Index = 0;
			this.mitmShowRegistrarUI.Text = "挂号界面(&R)";
			this.mitmShowRegistrarUI.Click += new System.EventHandler(this.mitmShowRegistrarUI_Click);
			// 
			// mitmShowDoctorUI
			// 
			this.mitmShowDoctorUI.Index = 1;
			this.mitmShowDoctorUI.Text = "就诊界面(&P)";
			this.mitmShowDoctorUI.Click += new System.EventHandler(this.mitmShowDoctorUI_Click);
			// 
			// mitmShowCashierUI
			// 
			this.mitmShowCashierUI.Index = 2;
			this.mitmShowCashierUI.Text = "收费界面(&B)";
			this.mitmShowCashierUI.Click += new System.EventHandler(this.mitmShowCashierUI_Click);
			// 
			// SystemMainmenu
			// 
			this.SystemMainmenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.mnuSystem});
			// 
			// mnuSystem
			// 
			this.mnuSystem.Index = 0;
			this.mnuSystem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mitmReLogin,
																					  this.menuItem4,
																					  this.mnuSetInterval,
																					  this.mnuLog,
																					  this.mnuStartUpdate,
																					  this.menuItem5,
																					  this.mitmQuit});
			this.mnuSystem.Text = "[&S].系统";
			// 
			// mitmReLogin
			// 
			this.mitmReLogin.Index = 0;
			this.mitmReLogin.Text = "重新登录(&R)";
			this.mitmReLogin.Click += new System.EventHandler(this.mitmReLogin_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.Text = "-";
			// 
			// mnuSetInterval
			// 
			this.mnuSetInterval.Index = 2;
			this.mnuSetInterval.MdiList = true;
			this.mnuSetInterval.Text = "更新间隔";
			this.mnuSetInterval.Click += new System.EventHandler(this.mnuSetInterval_Click);
			// 
			// mnuLog
			// 
			this.mnuLog.Index = 3;
			this.mnuLog.Text = "更新日志";
			this.mnuLog.Click += new System.EventHandler(this.mnuLog_Click);
			// 
			// mnuStartUpdate
			// 
			this.mnuStartUpdate.Index = 4;
			this.mnuStartUpdate.Text = "停止更新";
			this.mnuStartUpdate.Click += new System.EventHandler(this.mnuStartUpdate_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 5;
			this.menuItem5.Text = "-";
			// 
			// mitmQuit
			// 
			this.mitmQuit.Index = 6;
			this.mitmQuit.Text = "退出(&Q)";
			this.mitmQuit.Click += new System.EventHandler(this.mitmQuit_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 126);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(635, 233);
			this.panel1.TabIndex = 14;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(635, 233);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// frmMainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.ClientSize = new System.Drawing.Size(635, 425);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.staBillOfPrescriptionBottom);
			this.Controls.Add(this.tlbBillOfPrescriptionTop);
			this.Controls.Add(this.staRegistrationBottom);
			this.Controls.Add(this.tlbRegistrationTop);
			this.Controls.Add(this.staPrescriptionBottom);
			this.Controls.Add(this.tlbPrescriptionTop);
			this.IsMdiContainer = true;
			this.Name = "frmMainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "医院信息系统--门诊部";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.frmMainForm_Load);
			this.Closed += new System.EventHandler(this.frmMainForm_Closed);
			this.p31.EndInit();
			this.pnlDoctorName.EndInit();
			this.p32.EndInit();
			this.pnlDepartmentName.EndInit();
			this.p33.EndInit();
			this.p11.EndInit();
			this.pnlRegistrarName.EndInit();
			this.p13.EndInit();
			this.p21.EndInit();
			this.pnlCashierName.EndInit();
			this.p22.EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Left empty: clicking the top-level outpatient menu only opens its submenu, and the visit
		/// form is opened from mitmPrescription.
		/// </summary>
		private void mnuPrescription_Click(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// The login dialog runs before the updater starts, so the updater starts only after a
		/// successful login.
		/// </summary>
		private void frmMainForm_Load(object sender, System.EventArgs e)
		{
			ShowLoginForm();

			updater.StartUpdate();
		}

		private void ShowLoginForm()
		{
			// The main window stays hidden while the modal login dialog is up and is shown again
			// only after a successful login.
			this.Hide();
			frmLogin frmNew = new frmLogin();
			if (frmNew.ShowDialog() == DialogResult.OK)
			{
				frmNew.Dispose();
				SettingUIAndLoadCacheData();
				this.Show();
			}
			else
			{
				frmNew.Dispose();
				// Cancelling the login closes this window, and the Closed handler then ends the
				// process.
				this.Close();
			}
		}

		private void SettingUIAndLoadCacheData()
		{
			// If no user was cached, no role UI is applied and the window is still shown.
			if (CacheDataManager.GetCacheData("t_User") != null)
			{
				// This reads the first row of the cached user table, so that table needs at least
				// one row.
				int RoleID = Convert.ToInt32(((UsersEx)CacheDataManager.GetCacheData("t_User")).t_User.Rows[0]["RoleID"]);
				// The stored integer is cast straight to RoleEnum; a value that matches no named
				// member is legal in C# and falls through to default.
				switch ((UsersEx.RoleEnum)RoleID)
				{
					case UsersEx.RoleEnum.RegisterPerson:
						
						// Passing false leaves out the admin switch menu; only ShowAdministratorUI
						// and the admin switch handlers pass true.
						ShowRegistrarUI(false);
						break;
					case UsersEx.RoleEnum.Doctor:
						
						// The loader threads are started before the doctor UI is built, and the UI
						// is built without waiting for them.
						LoadDoctorCacheData();
						ShowDoctorUI(false);
						break;
					case UsersEx.RoleEnum.Cashier:
						
						ShowCashierUI(false);
						break;
					case UsersEx.RoleEnum.Administrator:
						
						// Administrators also get the doctor caches because they can switch to the
						// doctor UI from the admin menu.
						LoadDoctorCacheData();
						ShowAdministratorUI();
						break;
					// An unknown role ID closes the window, which ends the process.
					default:
						this.Close();
						break;
				}
			}
		}

		/// <summary>
		/// The four loads run in parallel and are never joined, so the doctor UI appears before the
		/// caches are filled. Code that reads them must cope with an entry not set yet.
		/// </summary>
		private void LoadDoctorCacheData()
		{
			//由于开单的的东西较多，现先进行缓存
			System.Threading.Thread thr = new System.Threading.Thread(new System.Threading.ThreadStart(LoadMedicineInfoToCache));
			// These are foreground threads, so the Closed handler's Environment.Exit also ends any
			// load still running.
			thr.Start();
			System.Threading.Thread thrCU = new System.Threading.Thread(new System.Threading.ThreadStart(LoadMedicineCommonUsageToCache));
			thrCU.Start();
			System.Threading.Thread thrD = new System.Threading.Thread(new System.Threading.ThreadStart(LoadDiseaseToCache));
			thrD.Start();
			// This loader reads t_User again on its own thread and relies on
			// SettingUIAndLoadCacheData having already found that entry set.
			System.Threading.Thread thrDo = new System.Threading.Thread(new System.Threading.ThreadStart(LoadDoctorInfoToCache));
			thrDo.Start();
		}

		/// <summary>
		/// Runs on a worker thread; it and the three other loaders may call SetCacheData at the
		/// same moment, each under its own key.
		/// </summary>
		private void LoadMedicineInfoToCache()
		{
			//装药品信息缓存
			MedicinesEx medicineex = new BLL.Medicine().GetMedicine();
			// A null result leaves the cache entry unset rather than storing null.
			if (medicineex != null)
				CacheDataManager.SetCacheData("t_Medicine", medicineex);
		}

		private void LoadMedicineCommonUsageToCache()
		{
			//装药品常用用法缓存
			CommonUsagesEx commonUsageex = new BLL.Medicine.CommonUsage().GetCommonUsage();
			if (commonUsageex != null)
				CacheDataManager.SetCacheData("t_CommonUsage", commonUsageex);
		}

		private void LoadDiseaseToCache()
		{
			//装常见病信息缓存
			DiseasesEx diseaseex = new BLL.Disease().GetDisease();
			if (diseaseex != null)
				CacheDataManager.SetCacheData("t_Disease", diseaseex);
		}

		private void LoadDoctorInfoToCache()
		{
			//装医师信息缓存
			UsersEx userex = ((UsersEx)CacheDataManager.GetCacheData("t_User"));
			// Precondition: t_User is cached with at least one row; the UserID taken from that
			// first row selects the doctor record to load.
			int userID = Convert.ToInt32(userex.t_User.Rows[0]["UserID"]);
			DoctorsEx doctorsex = new BLL.User.Doctor().GetDoctor(userID);
			if (doctorsex != null)
				CacheDataManager.SetCacheData("t_Doctor", doctorsex);
		}

		private void ShowAdministratorUI()
		{
			//管理员默认先显示挂号界面
			ShowRegistrarUI(true);
		}

		private void ShowRegistrarUI(bool showAdministratorMenu)
		{
			// The menu is rebuilt from scratch on every switch. Merge order fixes the top-level
			// order: role menu, then admin menu, then System last.
			DisplayMainMenu.MenuItems.Clear();
			DisplayMainMenu.MergeMenu(RegistrationMainMenu);
			if (showAdministratorMenu)
				DisplayMainMenu.MergeMenu(AdministratorMainMenu);

			DisplayMainMenu.MergeMenu(SystemMainmenu);
			this.Menu = DisplayMainMenu;
			// Only the registration toolbar and status bar stay; the other roles' bars are taken
			// off the form.
			this.Controls.Remove(tlbBillOfPrescriptionTop);
			this.Controls.Remove(tlbPrescriptionTop);
			this.Controls.Remove(staPrescriptionBottom);
			this.Controls.Remove(staBillOfPrescriptionBottom);
			// The bars removed above are still held by this form's fields, so a later switch can
			// add them back; here the registration bars are put back after a switch away from this
			// role.
			this.Controls.Add(tlbRegistrationTop);
			this.Controls.Add(staRegistrationBottom);
			//
			//加载所有挂号员相关信息到界面
			pnlRegistrarName.Text = ((UsersEx)CacheDataManager.GetCacheData("t_User")).t_User.Rows[0]["Name"].ToString();	
		}

		/// <summary>
		/// Same rebuild pattern as ShowRegistrarUI, using the prescription menu and bars; the
		/// status bar is filled from the Name and DepartmentName columns of the first t_User row.
		/// </summary>
		private void ShowDoctorUI(bool showAdministratorMenu)
		{
			DisplayMainMenu.MenuItems.Clear();
			DisplayMainMenu.MergeMenu(PrescriptionMainMenu);
			if (showAdministratorMenu)
				DisplayMainMenu.MergeMenu(AdministratorMainMenu);
			DisplayMainMenu.MergeMenu(SystemMainmenu);
			this.Menu = DisplayMainMenu;
			this.Controls.Remove(tlbBillOfPrescriptionTop);
			this.Controls.Remove(tlbRegistrationTop);
			this.Controls.Remove(staRegistrationBottom);
			this.Controls.Remove(staBillOfPrescriptionBottom);
			this.Controls.Add(tlbPrescriptionTop);
			this.Controls.Add(staPrescriptionBottom);
			//加载所有医师相关信息到界面
			UsersEx userex = (UsersEx)CacheDataManager.GetCacheData("t_User");
			pnlDoctorName.Text = userex.t_User.Rows[0]["Name"].ToString();
			pnlDepartmentName.Text = userex.t_User.Rows[0]["DepartmentName"].ToString();
		}

		/// <summary>
		/// Same pattern again for the billing role; only the Name column is shown in its status
		/// bar.
		/// </summary>
		private void ShowCashierUI(bool showAdministratorMenu)
		{
			DisplayMainMenu.MenuItems.Clear();
			DisplayMainMenu.MergeMenu(BillOfPrescriptionMainMenu);
			if (showAdministratorMenu)
				DisplayMainMenu.MergeMenu(AdministratorMainMenu);
			DisplayMainMenu.MergeMenu(SystemMainmenu);
			this.Menu = DisplayMainMenu;
			this.Controls.Remove(tlbRegistrationTop);
			this.Controls.Remove(tlbPrescriptionTop);
			this.Controls.Remove(staPrescriptionBottom);
			this.Controls.Remove(staRegistrationBottom);
			this.Controls.Add(tlbBillOfPrescriptionTop);
			this.Controls.Add(staBillOfPrescriptionBottom);
			//加载所有收费员相关信息到界面
			pnlCashierName.Text = ((UsersEx)CacheDataManager.GetCacheData("t_User")).t_User.Rows[0]["Name"].ToString();		
		}

		private void ShowPatientNewForm()
		{
			frmPatientNew frmNew = new frmPatientNew();
			// ShowDialog does not dispose the form when it closes, so it is disposed here. The
			// same holds for the other modal forms below.
			frmNew.ShowDialog();
			frmNew.Dispose();
		}

		private void ShowPatientEditForm()
		{
			frmPatientEdit frmNew = new frmPatientEdit();
			frmNew.ShowDialog();
			frmNew.Dispose();
		}

		private void ShowRegistrationNewForm()
		{
			frmRegistrationNew frmNew = new frmRegistrationNew();
			frmNew.ShowDialog();
			frmNew.Dispose();
		}

		private void tlbRegistrationTop_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Each case index must match the button order given to Buttons.AddRange in
			// InitializeComponent: registration, new patient, edit patient.
			switch (tlbRegistrationTop.Buttons.IndexOf(e.Button))
			{
				case 0:
					ShowRegistrationNewForm();
						break;
				case 1:
					ShowPatientNewForm();
						break;
				case 2:
					ShowPatientEditForm();
						break;
				default:
						break;
			}
		}

		private void mitmRegistration_Click(object sender, System.EventArgs e)
		{
			ShowRegistrationNewForm();
		}

		private void mitmPatientNew_Click(object sender, System.EventArgs e)
		{
			ShowPatientNewForm();
		}

		private void mitmPatientEdit_Click(object sender, System.EventArgs e)
		{
			ShowPatientEditForm();
		}

		private void tlbPrescriptionTop_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Index 0 is the only button on this toolbar, so any other result, including -1 from
			// IndexOf, does nothing.
			switch (tlbPrescriptionTop.Buttons.IndexOf(e.Button))
			{
				case 0:
					ShowPrescriptionNewForm();
                    break;
				default:
					break;
			}
		}

		private void ShowPrescriptionNewForm()
		{
			frmPrescriptionNew frmNew = new frmPrescriptionNew();
			frmNew.ShowDialog();
			frmNew.Dispose();
		}

		private void mitmPrescription_Click(object sender, System.EventArgs e)
		{
			ShowPrescriptionNewForm();
		}

		private void ShowBillOfPrescriptionNewForm()
		{
			frmBillOfPrescriptionNew frmNew = new frmBillOfPrescriptionNew();
			frmNew.ShowDialog();
			frmNew.Dispose();
		}

		private void tlbBillOfPrescriptionTop_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			switch (tlbBillOfPrescriptionTop.Buttons.IndexOf(e.Button))
			{
				case 0:
					ShowBillOfPrescriptionNewForm();
					break;
				default:
					break;
			}
		}

		private void mitmBillOfPrescription_Click(object sender, System.EventArgs e)
		{
			ShowBillOfPrescriptionNewForm();
		}

		/// <summary>
		/// The admin switch handlers pass true so the switch menu stays in the rebuilt menu; only
		/// the role part of the menu and the bars change.
		/// </summary>
		private void mitmShowRegistrarUI_Click(object sender, System.EventArgs e)
		{
			ShowRegistrarUI(true);
		}

		private void mitmShowDoctorUI_Click(object sender, System.EventArgs e)
		{
			ShowDoctorUI(true);
		}

		private void mitmShowCashierUI_Click(object sender, System.EventArgs e)
		{
			ShowCashierUI(true);
		}

		private void mitmReLogin_Click(object sender, System.EventArgs e)
		{
			// Logging in again reapplies the role UI but does not restart the updater. Cancelling
			// it closes the application.
			ShowLoginForm();
		}

		private void mitmQuit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void frmMainForm_Closed(object sender, System.EventArgs e)
		{
            //先停用更新器，再退出进程
			StopUpdater();
			
			// Exit code 0 is returned however the window was closed, including after a cancelled
			// login or an unknown role.
			System.Environment.Exit( 0 );
		}

		private void mnuStartUpdate_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The choice rests on the menu text, which starts as "停止更新" because the updater
				// begins running after load.
				if ((sender as MenuItem).Text == "停止更新")
				{
					// StopUpdater is used here for its null check; the text is then set directly,
					// and UpdateMenuState may set the same text again when the updater reports its
					// new state.
					StopUpdater();
					(sender as MenuItem).Text = "开始更新";
				}
				else
				{
					updater.ReStartUpdate();
					(sender as MenuItem).Text = "停止更新";
				}
			}
			catch(Exception ex)
			{
				// Updater failures on start or stop are shown to the user and the menu text stays
				// unchanged.
				MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			
		}

		private void mnuSetInterval_Click(object sender, System.EventArgs e)
		{
			// The dialog is seeded with the updater's current interval, so closing it with Cancel
			// leaves that value untouched.
			frmSetInterval frm = new frmSetInterval(updater.Interval);
			frm.ShowDialog();
			// The new interval is applied only when the dialog closes with OK; it is passed to the
			// updater as the dialog returns it.
			if (frm.DialogResult == DialogResult.OK)
				updater.Interval = frm.UpdateInterval;
			frm.Dispose();
			
		}

		private void mnuLog_Click(object sender, System.EventArgs e)
		{
			frmLog frm = new frmLog();
			// The dialog is pre-filled with the updater's current log path before it is shown.
			frm.LogFile = updater.LogFile;
			frm.ShowDialog();
			// The log file path changes only on OK.
			if (frm.DialogResult == DialogResult.OK)
				updater.LogFile = frm.LogFile;
			frm.Dispose();
		}




	}
}
