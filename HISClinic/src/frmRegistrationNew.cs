/*
 * Runs outpatient registration: the patient lookup control finds a patient, and its completed and
 * failed events turn the Save button on or off. On load the form fills registration types and
 * departments, and keeps the full doctor list in _doctors. Each department change filters that
 * list into the doctor combo. Save builds a detached registration row from the selections and the
 * cached logged-in user, then calls AddRegistration. After each attempt, pass or fail, the lookup
 * is reset so the next patient must be found before Save works again.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using HISClinic.BLL;
using HISClinic.DataModel;
using HISClinic.UIProcess;

namespace HISClinic
{
	/// <summary>
	/// 门诊挂号
	/// </summary>
	public class frmRegistrationNew : System.Windows.Forms.Form
	{
		private HISClinic.Controls.PatientInfo patientInfo;
		private System.Windows.Forms.GroupBox grpRegistration;
		private System.Windows.Forms.Label lblRegistrationType;
		private System.Windows.Forms.Label lblDepartment;
		private System.Windows.Forms.Label lblDoctor;
		private System.Windows.Forms.ComboBox cboRegistrationType;
		private System.Windows.Forms.ComboBox cboDepartment;
		private System.Windows.Forms.ComboBox cboDoctor;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// All doctors, loaded once in Load; it stays null if loading failed, and the department
		/// handler then does nothing.
		/// </summary>
		private DoctorsEx _doctors;

		public frmRegistrationNew()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.patientInfo = new HISClinic.Controls.PatientInfo();
			this.grpRegistration = new System.Windows.Forms.GroupBox();
			this.lblRegistrationType = new System.Windows.Forms.Label();
			this.lblDepartment = new System.Windows.Forms.Label();
			this.lblDoctor = new System.Windows.Forms.Label();
			this.cboRegistrationType = new System.Windows.Forms.ComboBox();
			this.cboDepartment = new System.Windows.Forms.ComboBox();
			this.cboDoctor = new System.Windows.Forms.ComboBox();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpRegistration.SuspendLayout();
			this.SuspendLayout();
			// 
			// patientInfo
			// 
			this.patientInfo.BackColor = System.Drawing.Color.AliceBlue;
			this.patientInfo.Location = new System.Drawing.Point(8, 8);
			this.patientInfo.Name = "patientInfo";
			this.patientInfo.Size = new System.Drawing.Size(472, 64);
			this.patientInfo.TabIndex = 0;
			this.patientInfo.GetPatientInfoCompleted += new HISClinic.Controls.OnGetPatientInfoCompleted(this.patientInfo_GetPatientInfoCompleted);
			this.patientInfo.GetPatientInfoFailed += new HISClinic.Controls.OnGetPatientInfoFailed(this.patientInfo_GetPatientInfoFailed);
			// 
			// lblRegistrationType
			// 
			this.lblRegistrationType.AutoSize = true;
			this.lblRegistrationType.Location = new System.Drawing.Point(16, 28);
			this.lblRegistrationType.Name = "lblRegistrationType";
			this.lblRegistrationType.Text = "挂号类别：";
			// 
			// cboRegistrationType
			// 
			this.cboRegistrationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboRegistrationType.Location = new System.Drawing.Point(84, 24);
			this.cboRegistrationType.Name = "cboRegistrationType";
			this.cboRegistrationType.Size = new System.Drawing.Size(120, 20);
			this.cboRegistrationType.TabIndex = 1;
			// 
			// lblDepartment
			// 
			this.lblDepartment.AutoSize = true;
			this.lblDepartment.Location = new System.Drawing.Point(214, 28);
			this.lblDepartment.Name = "lblDepartment";
			this.lblDepartment.Text = "科  室：";
			// 
			// cboDepartment
			// 
			this.cboDepartment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDepartment.Location = new System.Drawing.Point(270, 24);
			this.cboDepartment.Name = "cboDepartment";
			this.cboDepartment.Size = new System.Drawing.Size(120, 20);
			this.cboDepartment.TabIndex = 2;
			this.cboDepartment.SelectedIndexChanged += new System.EventHandler(this.cboDepartment_SelectedIndexChanged);
			// 
			// lblDoctor
			// 
			this.lblDoctor.AutoSize = true;
			this.lblDoctor.Location = new System.Drawing.Point(400, 28);
			this.lblDoctor.Name = "lblDoctor";
			this.lblDoctor.Text = "医  生：";
			// 
			// cboDoctor
			// 
			this.cboDoctor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDoctor.Location = new System.Drawing.Point(456, 24);
			this.cboDoctor.Name = "cboDoctor";
			this.cboDoctor.Size = new System.Drawing.Size(120, 20);
			this.cboDoctor.TabIndex = 3;
			// 
			// grpRegistration
			// 
			this.grpRegistration.BackColor = System.Drawing.Color.AliceBlue;
			this.grpRegistration.Controls.Add(this.lblRegistrationType);
			this.grpRegistration.Controls.Add(this.cboRegistrationType);
			this.grpRegistration.Controls.Add(this.lblDepartment);
			this.grpRegistration.Controls.Add(this.cboDepartment);
			this.grpRegistration.Controls.Add(this.lblDoctor);
			this.grpRegistration.Controls.Add(this.cboDoctor);
			this.grpRegistration.Location = new System.Drawing.Point(8, 80);
			this.grpRegistration.Name = "grpRegistration";
			this.grpRegistration.Size = new System.Drawing.Size(600, 64);
			this.grpRegistration.TabStop = false;
			this.grpRegistration.Text = "挂号信息";
			// 
			// btnSave
			// 
			this.btnSave.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.btnSave.Enabled = false;
			this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnSave.Location = new System.Drawing.Point(440, 154);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(75, 25);
			this.btnSave.TabIndex = 4;
			this.btnSave.Text = "挂 号";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCancel.Location = new System.Drawing.Point(528, 154);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 25);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "关 闭";
			// 
			// frmRegistrationNew
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(616, 190);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.grpRegistration);
			this.Controls.Add(this.patientInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmRegistrationNew";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "门诊挂号";
			this.Load += new System.EventHandler(this.frmRegistrationNew_Load);
			this.grpRegistration.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Doctors are loaded before departments are bound, because binding cboDepartment selects
		/// its first row and raises SelectedIndexChanged, which filters _doctors. DisplayMember and
		/// ValueMember are set before DataSource, so the first SelectedValue is already an ID.
		/// </summary>
		private void frmRegistrationNew_Load(object sender, System.EventArgs e)
		{
			try
			{
				RegistrationTypesEx registrationTypes = new RegistrationType().GetRegistrationType();
				if (registrationTypes != null)
				{
					this.cboRegistrationType.DisplayMember = "Name";
					this.cboRegistrationType.ValueMember = "RegistrationTypeID";
					this.cboRegistrationType.DataSource = registrationTypes.t_RegistrationType;
				}
				_doctors = new User.Doctor().GetDoctor();
				DepartmentsEx departments = new Department().GetDepartment();
				if (departments != null)
				{
					this.cboDepartment.DisplayMember = "Name";
					this.cboDepartment.ValueMember = "DepartmentID";
					this.cboDepartment.DataSource = departments.t_Department;
				}
			}
			catch (Exception error)
			{
				// A failure part-way leaves any lists bound so far in place, and the form stays
				// open.
				MessageProcess.ShowError(error.Message);
			}
		}

		/// <summary>
		/// 只列出所选科室的医生
		/// </summary>
		private void cboDepartment_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_doctors == null || this.cboDepartment.SelectedValue == null)
				return;
			// A new view per change replaces the old filter. For example, department 2 gives
			// "DepartmentID=2", and a department with no doctors leaves cboDoctor empty with a
			// null SelectedValue.
			DataView doctorView = new DataView(_doctors.t_Doctor);
			doctorView.RowFilter = "DepartmentID=" + Convert.ToInt32(this.cboDepartment.SelectedValue);
			this.cboDoctor.DisplayMember = "Name";
			this.cboDoctor.ValueMember = "DoctorID";
			this.cboDoctor.DataSource = doctorView;
		}

		private void patientInfo_GetPatientInfoCompleted()
		{
			this.btnSave.Enabled = true;
		}

		private void patientInfo_GetPatientInfoFailed()
		{
			this.btnSave.Enabled = false;
		}

		/// <summary>
		/// 挂号
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			// With no patient found there is nothing to register, so it returns silently.
			if (this.patientInfo.PatientRow == null)
				return;
			// Department is not checked directly: an empty or unfiltered doctor list gives a null
			// doctor value, which lands here.
			if (this.cboRegistrationType.SelectedValue == null || this.cboDoctor.SelectedValue == null)
			{
				MessageProcess.ShowWarning("请选择挂号类别、科室和医生。");
				return;
			}
			try
			{
				// The registrar is the first row of the cached "t_User" entry, so a user must have
				// logged in first; a missing entry ends in the catch below.
				UsersEx usersEx = (UsersEx)CacheDataManager.GetCacheData("t_User");
				// The row comes from a fresh dataset and is never added to its table;
				// AddRegistration receives it detached.
				Registrations.t_RegistrationRow registrationRow = new RegistrationsEx().t_Registration.Newt_RegistrationRow();
				registrationRow.PatientID = this.patientInfo.PatientRow.PatientID;
				registrationRow.RegistrationTypeID = Convert.ToInt32(this.cboRegistrationType.SelectedValue);
				registrationRow.DeparptmentID = Convert.ToInt32(this.cboDepartment.SelectedValue);
				registrationRow.RegistrarID = usersEx.t_User[0].UserID;
				registrationRow.DoctorID = Convert.ToInt32(this.cboDoctor.SelectedValue);
				// 0: not used yet by a prescription (ut_UseRegistration marks it used)
				registrationRow.Status = 0;
				if (new Registration().AddRegistration(registrationRow))
					MessageProcess.ShowInformation("挂号成功!");
				else
					MessageProcess.ShowWarning("挂号失败。");
				// Runs after success and after failure alike, so the same lookup cannot be
				// registered twice without a new search.
				this.btnSave.Enabled = false;
				this.patientInfo.WaitForFindNextPatient();
			}
			catch (Exception error)
			{
				MessageProcess.ShowError(error.Message);
			}
		}
	}
}
