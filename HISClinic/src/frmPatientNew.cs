/*
 * Registration form for new patients. btnSave_Click checks the name, the card number and the birth
 * date in that order, and stops at the first failure with that field focused. Otherwise it copies
 * the inputs into a new patient row, passes the row to Patient.AddPatientInfo and clears the form
 * through WaitForNextPatient. If the save throws, the error is shown and the entries are kept.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using HISClinic.BLL;
using HISClinic.DataModel;
using HISClinic.UIProcess;

namespace HISClinic
{
	/// <summary>
	/// 注册病人信息
	/// </summary>
	public class frmPatientNew : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox grpPatientInfo;
		private System.Windows.Forms.Label lblCardNumber;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lblSex;
		private System.Windows.Forms.Label lblBirthDate;
		private System.Windows.Forms.Label lblTelephone;
		private System.Windows.Forms.Label lblMobile;
		private System.Windows.Forms.Label lblAddress;
		private System.Windows.Forms.TextBox txtCardNumber;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.RadioButton rdoMale;
		private System.Windows.Forms.RadioButton rdoFemale;
		private System.Windows.Forms.DateTimePicker dtpBirthDate;
		private System.Windows.Forms.TextBox txtTelephone;
		private System.Windows.Forms.TextBox txtMobile;
		private System.Windows.Forms.TextBox txtAddress;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		public frmPatientNew()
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
			this.grpPatientInfo = new System.Windows.Forms.GroupBox();
			this.lblCardNumber = new System.Windows.Forms.Label();
			this.lblName = new System.Windows.Forms.Label();
			this.lblSex = new System.Windows.Forms.Label();
			this.lblBirthDate = new System.Windows.Forms.Label();
			this.lblTelephone = new System.Windows.Forms.Label();
			this.lblMobile = new System.Windows.Forms.Label();
			this.lblAddress = new System.Windows.Forms.Label();
			this.txtCardNumber = new System.Windows.Forms.TextBox();
			this.txtName = new System.Windows.Forms.TextBox();
			this.rdoMale = new System.Windows.Forms.RadioButton();
			this.rdoFemale = new System.Windows.Forms.RadioButton();
			this.dtpBirthDate = new System.Windows.Forms.DateTimePicker();
			this.txtTelephone = new System.Windows.Forms.TextBox();
			this.txtMobile = new System.Windows.Forms.TextBox();
			this.txtAddress = new System.Windows.Forms.TextBox();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpPatientInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblCardNumber
			// 
			this.lblCardNumber.AutoSize = true;
			this.lblCardNumber.Location = new System.Drawing.Point(16, 26);
			this.lblCardNumber.Name = "lblCardNumber";
			this.lblCardNumber.Text = "卡  号：";
			// 
			// txtCardNumber
			// 
			this.txtCardNumber.Location = new System.Drawing.Point(80, 22);
			this.txtCardNumber.MaxLength = 15;
			this.txtCardNumber.Name = "txtCardNumber";
			this.txtCardNumber.Size = new System.Drawing.Size(130, 21);
			this.txtCardNumber.TabIndex = 0;
			this.txtCardNumber.Text = "";
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Location = new System.Drawing.Point(226, 26);
			this.lblName.Name = "lblName";
			this.lblName.Text = "姓  名：";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(290, 22);
			this.txtName.MaxLength = 20;
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(130, 21);
			this.txtName.TabIndex = 1;
			this.txtName.Text = "";
			// 
			// lblSex
			// 
			this.lblSex.AutoSize = true;
			this.lblSex.Location = new System.Drawing.Point(16, 58);
			this.lblSex.Name = "lblSex";
			this.lblSex.Text = "性  别：";
			// 
			// rdoMale
			// 
			this.rdoMale.Checked = true;
			this.rdoMale.Location = new System.Drawing.Point(80, 54);
			this.rdoMale.Name = "rdoMale";
			this.rdoMale.Size = new System.Drawing.Size(50, 24);
			this.rdoMale.TabIndex = 2;
			this.rdoMale.TabStop = true;
			this.rdoMale.Text = "男";
			// 
			// rdoFemale
			// 
			this.rdoFemale.Location = new System.Drawing.Point(140, 54);
			this.rdoFemale.Name = "rdoFemale";
			this.rdoFemale.Size = new System.Drawing.Size(50, 24);
			this.rdoFemale.TabIndex = 3;
			this.rdoFemale.Text = "女";
			// 
			// lblBirthDate
			// 
			this.lblBirthDate.AutoSize = true;
			this.lblBirthDate.Location = new System.Drawing.Point(226, 58);
			this.lblBirthDate.Name = "lblBirthDate";
			this.lblBirthDate.Text = "出生年月：";
			// 
			// dtpBirthDate
			// 
			this.dtpBirthDate.CustomFormat = "yyyy-MM";
			this.dtpBirthDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpBirthDate.Location = new System.Drawing.Point(290, 54);
			this.dtpBirthDate.Name = "dtpBirthDate";
			this.dtpBirthDate.ShowUpDown = true;
			this.dtpBirthDate.Size = new System.Drawing.Size(130, 21);
			this.dtpBirthDate.TabIndex = 4;
			// 
			// lblTelephone
			// 
			this.lblTelephone.AutoSize = true;
			this.lblTelephone.Location = new System.Drawing.Point(16, 90);
			this.lblTelephone.Name = "lblTelephone";
			this.lblTelephone.Text = "联系电话：";
			// 
			// txtTelephone
			// 
			this.txtTelephone.Location = new System.Drawing.Point(80, 86);
			this.txtTelephone.MaxLength = 15;
			this.txtTelephone.Name = "txtTelephone";
			this.txtTelephone.Size = new System.Drawing.Size(130, 21);
			this.txtTelephone.TabIndex = 5;
			this.txtTelephone.Text = "";
			// 
			// lblMobile
			// 
			this.lblMobile.AutoSize = true;
			this.lblMobile.Location = new System.Drawing.Point(226, 90);
			this.lblMobile.Name = "lblMobile";
			this.lblMobile.Text = "联系手机：";
			// 
			// txtMobile
			// 
			this.txtMobile.Location = new System.Drawing.Point(290, 86);
			this.txtMobile.MaxLength = 15;
			this.txtMobile.Name = "txtMobile";
			this.txtMobile.Size = new System.Drawing.Size(130, 21);
			this.txtMobile.TabIndex = 6;
			this.txtMobile.Text = "";
			// 
			// lblAddress
			// 
			this.lblAddress.AutoSize = true;
			this.lblAddress.Location = new System.Drawing.Point(16, 122);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Text = "联系地址：";
			// 
			// txtAddress
			// 
			this.txtAddress.Location = new System.Drawing.Point(80, 118);
			this.txtAddress.MaxLength = 80;
			this.txtAddress.Name = "txtAddress";
			this.txtAddress.Size = new System.Drawing.Size(340, 21);
			this.txtAddress.TabIndex = 7;
			this.txtAddress.Text = "";
			// 
			// grpPatientInfo
			// 
			this.grpPatientInfo.BackColor = System.Drawing.Color.AliceBlue;
			this.grpPatientInfo.Controls.Add(this.lblCardNumber);
			this.grpPatientInfo.Controls.Add(this.txtCardNumber);
			this.grpPatientInfo.Controls.Add(this.lblName);
			this.grpPatientInfo.Controls.Add(this.txtName);
			this.grpPatientInfo.Controls.Add(this.lblSex);
			this.grpPatientInfo.Controls.Add(this.rdoMale);
			this.grpPatientInfo.Controls.Add(this.rdoFemale);
			this.grpPatientInfo.Controls.Add(this.lblBirthDate);
			this.grpPatientInfo.Controls.Add(this.dtpBirthDate);
			this.grpPatientInfo.Controls.Add(this.lblTelephone);
			this.grpPatientInfo.Controls.Add(this.txtTelephone);
			this.grpPatientInfo.Controls.Add(this.lblMobile);
			this.grpPatientInfo.Controls.Add(this.txtMobile);
			this.grpPatientInfo.Controls.Add(this.lblAddress);
			this.grpPatientInfo.Controls.Add(this.txtAddress);
			this.grpPatientInfo.Location = new System.Drawing.Point(8, 4);
			this.grpPatientInfo.Name = "grpPatientInfo";
			this.grpPatientInfo.Size = new System.Drawing.Size(438, 154);
			this.grpPatientInfo.TabStop = false;
			this.grpPatientInfo.Text = "病人信息";
			// 
			// btnSave
			// 
			this.btnSave.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnSave.Location = new System.Drawing.Point(274, 168);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(75, 25);
			this.btnSave.TabIndex = 8;
			this.btnSave.Text = "保 存";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCancel.Location = new System.Drawing.Point(362, 168);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 25);
			this.btnCancel.TabIndex = 9;
			this.btnCancel.Text = "取 消";
			// 
			// frmPatientNew
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(454, 204);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.grpPatientInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmPatientNew";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "注册病人信息";
			this.grpPatientInfo.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// 保存
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			if (this.txtName.Text.Trim().Length <= 0)
			{
				MessageProcess.ShowWarning("姓名不能为空值。");
				this.txtName.Focus();
			}
			else if (this.txtCardNumber.Text.Trim().Length <= 0)
			{
				MessageProcess.ShowWarning("卡号不能为空值。");
				this.txtCardNumber.Focus();
			}
			else if ((DateTime.Today - this.dtpBirthDate.Value.Date).TotalDays < 0)
			{
				// Reached when the birth date is in the future; for example, a date two days after
				// today gives TotalDays of -2.
				MessageProcess.ShowWarning("出生年月设置不合法。");
				this.dtpBirthDate.Focus();
			}
			else
			{
				try
				{
					// The row comes from a throwaway dataset and is never added to its table; only
					// its values are sent.
					Patients.t_PatientRow patientRow = new PatientsEx().t_Patient.Newt_PatientRow();
					patientRow.CardNumber = this.txtCardNumber.Text.Trim();
					patientRow.Name = this.txtName.Text.Trim();
					// True means male, which is also the default radio button.
					patientRow.Sex = this.rdoMale.Checked;
					// Today stands for "no birth date", as in frmPatientEdit.
					if (!DateTime.Today.Equals(this.dtpBirthDate.Value.Date))
						patientRow.BirthDate = this.dtpBirthDate.Value.Date;
					patientRow.Telephone = this.txtTelephone.Text.Trim();
					patientRow.Mobile = this.txtMobile.Text.Trim();
					patientRow.Address = this.txtAddress.Text.Trim();
					new Patient().AddPatientInfo(patientRow);
					// Shown whenever AddPatientInfo returns without an exception.
					MessageProcess.ShowInformation("注册病人信息成功!");
					WaitForNextPatient();
				}
				catch (Exception error)
				{
					MessageProcess.ShowError(error.Message);
				}
			}
		}

		/// <summary>
		/// 清空，等待下个病人
		/// </summary>
		private void WaitForNextPatient()
		{
			this.txtCardNumber.Text = "";
			this.txtName.Text = "";
			this.rdoMale.Checked = true;
			// Resetting the picker to today means the next save stores no birth date unless the
			// user changes it. The picker shows only year and month but keeps today's day, so
			// stepping back one month stores that month with today's day number.
			this.dtpBirthDate.Value = DateTime.Today;
			this.txtTelephone.Text = "";
			this.txtMobile.Text = "";
			this.txtAddress.Text = "";
			this.txtCardNumber.Focus();
		}
	}
}
