/*
 * A form where a doctor writes an outpatient prescription for a patient found through the
 * PatientInfo control. On load, the diagnosis, medicine and usage lists are filled from cached
 * tables. When the control reports a patient, a new PrescriptionsEx with one master row is built
 * and editing is enabled. Add and remove change the detail rows and re-total them. Save fills in
 * the diagnoses and hands the dataset and registration ID to Prescription. A successful save or a
 * failed lookup calls WaitForNextPatient, which clears the shared state and disables editing until
 * the next patient is found.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using HISClinic.BLL;
using HISClinic.DataModel;
using HISClinic.UIProcess;
using HISClinic.UIProcess.ColumnStyles;

namespace HISClinic
{
	/// <summary>
	/// 门诊就诊：医生为挂号的病人开处方
	/// </summary>
	public class frmPrescriptionNew : System.Windows.Forms.Form
	{
		private HISClinic.Controls.PatientInfo patientInfo;
		private System.Windows.Forms.GroupBox grpDiagnosis;
		private System.Windows.Forms.Label lblDiagnosis1;
		private System.Windows.Forms.Label lblDiagnosis2;
		private System.Windows.Forms.ComboBox cboDiagnosis1;
		private System.Windows.Forms.ComboBox cboDiagnosis2;
		private System.Windows.Forms.CheckBox chkFirstVisit;
		private System.Windows.Forms.GroupBox grpMedicine;
		private System.Windows.Forms.Label lblMedicine;
		private System.Windows.Forms.ComboBox cboMedicine;
		private System.Windows.Forms.Label lblMedicineInfo;
		private System.Windows.Forms.Label lblCommonUsage;
		private System.Windows.Forms.ComboBox cboCommonUsage;
		private System.Windows.Forms.Label lblDailyTimes;
		private System.Windows.Forms.NumericUpDown nudDailyTimes;
		private System.Windows.Forms.Label lblDosage;
		private System.Windows.Forms.NumericUpDown nudDosage;
		private System.Windows.Forms.Label lblQuantity;
		private System.Windows.Forms.NumericUpDown nudQuantity;
		private System.Windows.Forms.Button btnAddLine;
		private System.Windows.Forms.Button btnRemoveLine;
		private System.Windows.Forms.DataGrid dgdDetail;
		private System.Windows.Forms.DataGridTableStyle dgsDetail;
		private System.Windows.Forms.Label lblSumTotal;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// These three are set together when a patient is found and cleared by WaitForNextPatient;
		/// the add, remove and save buttons are enabled only while they are set.
		/// </summary>
		private PrescriptionsEx _prescriptions;
		private Prescriptions.t_PrescriptionMasterRow _masterRow;
		/// <summary>
		/// Stays 0 when FindRegistration finds no registration for this patient and doctor.
		/// </summary>
		private long _registrationID;
		private MedicinesEx _medicines;

		public frmPrescriptionNew()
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
			this.grpDiagnosis = new System.Windows.Forms.GroupBox();
			this.lblDiagnosis1 = new System.Windows.Forms.Label();
			this.lblDiagnosis2 = new System.Windows.Forms.Label();
			this.cboDiagnosis1 = new System.Windows.Forms.ComboBox();
			this.cboDiagnosis2 = new System.Windows.Forms.ComboBox();
			this.chkFirstVisit = new System.Windows.Forms.CheckBox();
			this.grpMedicine = new System.Windows.Forms.GroupBox();
			this.lblMedicine = new System.Windows.Forms.Label();
			this.cboMedicine = new System.Windows.Forms.ComboBox();
			this.lblMedicineInfo = new System.Windows.Forms.Label();
			this.lblCommonUsage = new System.Windows.Forms.Label();
			this.cboCommonUsage = new System.Windows.Forms.ComboBox();
			this.lblDailyTimes = new System.Windows.Forms.Label();
			this.nudDailyTimes = new System.Windows.Forms.NumericUpDown();
			this.lblDosage = new System.Windows.Forms.Label();
			this.nudDosage = new System.Windows.Forms.NumericUpDown();
			this.lblQuantity = new System.Windows.Forms.Label();
			this.nudQuantity = new System.Windows.Forms.NumericUpDown();
			this.btnAddLine = new System.Windows.Forms.Button();
			this.btnRemoveLine = new System.Windows.Forms.Button();
			this.dgdDetail = new System.Windows.Forms.DataGrid();
			this.dgsDetail = new System.Windows.Forms.DataGridTableStyle();
			this.lblSumTotal = new System.Windows.Forms.Label();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.nudDailyTimes)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudDosage)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudQuantity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgdDetail)).BeginInit();
			this.grpDiagnosis.SuspendLayout();
			this.grpMedicine.SuspendLayout();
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
			// lblDiagnosis1
			// 
			this.lblDiagnosis1.AutoSize = true;
			this.lblDiagnosis1.Location = new System.Drawing.Point(12, 24);
			this.lblDiagnosis1.Name = "lblDiagnosis1";
			this.lblDiagnosis1.Text = "诊断一：";
			// 
			// cboDiagnosis1
			// 
			this.cboDiagnosis1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDiagnosis1.Location = new System.Drawing.Point(70, 20);
			this.cboDiagnosis1.Name = "cboDiagnosis1";
			this.cboDiagnosis1.Size = new System.Drawing.Size(150, 20);
			this.cboDiagnosis1.TabIndex = 0;
			// 
			// lblDiagnosis2
			// 
			this.lblDiagnosis2.AutoSize = true;
			this.lblDiagnosis2.Location = new System.Drawing.Point(232, 24);
			this.lblDiagnosis2.Name = "lblDiagnosis2";
			this.lblDiagnosis2.Text = "诊断二：";
			// 
			// cboDiagnosis2
			// 
			this.cboDiagnosis2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDiagnosis2.Location = new System.Drawing.Point(290, 20);
			this.cboDiagnosis2.Name = "cboDiagnosis2";
			this.cboDiagnosis2.Size = new System.Drawing.Size(150, 20);
			this.cboDiagnosis2.TabIndex = 1;
			// 
			// chkFirstVisit
			// 
			this.chkFirstVisit.Checked = true;
			this.chkFirstVisit.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkFirstVisit.Location = new System.Drawing.Point(456, 18);
			this.chkFirstVisit.Name = "chkFirstVisit";
			this.chkFirstVisit.Size = new System.Drawing.Size(60, 24);
			this.chkFirstVisit.TabIndex = 2;
			this.chkFirstVisit.Text = "初诊";
			// 
			// grpDiagnosis
			// 
			this.grpDiagnosis.BackColor = System.Drawing.Color.AliceBlue;
			this.grpDiagnosis.Controls.Add(this.lblDiagnosis1);
			this.grpDiagnosis.Controls.Add(this.cboDiagnosis1);
			this.grpDiagnosis.Controls.Add(this.lblDiagnosis2);
			this.grpDiagnosis.Controls.Add(this.cboDiagnosis2);
			this.grpDiagnosis.Controls.Add(this.chkFirstVisit);
			this.grpDiagnosis.Location = new System.Drawing.Point(8, 76);
			this.grpDiagnosis.Name = "grpDiagnosis";
			this.grpDiagnosis.Size = new System.Drawing.Size(640, 52);
			this.grpDiagnosis.TabStop = false;
			this.grpDiagnosis.Text = "诊断";
			// 
			// lblMedicine
			// 
			this.lblMedicine.AutoSize = true;
			this.lblMedicine.Location = new System.Drawing.Point(12, 24);
			this.lblMedicine.Name = "lblMedicine";
			this.lblMedicine.Text = "药  品：";
			// 
			// cboMedicine
			// 
			this.cboMedicine.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboMedicine.Location = new System.Drawing.Point(70, 20);
			this.cboMedicine.Name = "cboMedicine";
			this.cboMedicine.Size = new System.Drawing.Size(150, 20);
			this.cboMedicine.TabIndex = 0;
			this.cboMedicine.SelectedIndexChanged += new System.EventHandler(this.cboMedicine_SelectedIndexChanged);
			// 
			// lblMedicineInfo
			// 
			this.lblMedicineInfo.Location = new System.Drawing.Point(232, 24);
			this.lblMedicineInfo.Name = "lblMedicineInfo";
			this.lblMedicineInfo.Size = new System.Drawing.Size(260, 17);
			this.lblMedicineInfo.Text = "";
			// 
			// lblCommonUsage
			// 
			this.lblCommonUsage.AutoSize = true;
			this.lblCommonUsage.Location = new System.Drawing.Point(12, 54);
			this.lblCommonUsage.Name = "lblCommonUsage";
			this.lblCommonUsage.Text = "用  法：";
			// 
			// cboCommonUsage
			// 
			this.cboCommonUsage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboCommonUsage.Location = new System.Drawing.Point(70, 50);
			this.cboCommonUsage.Name = "cboCommonUsage";
			this.cboCommonUsage.Size = new System.Drawing.Size(100, 20);
			this.cboCommonUsage.TabIndex = 1;
			// 
			// lblDailyTimes
			// 
			this.lblDailyTimes.AutoSize = true;
			this.lblDailyTimes.Location = new System.Drawing.Point(180, 54);
			this.lblDailyTimes.Name = "lblDailyTimes";
			this.lblDailyTimes.Text = "每日次数：";
			// 
			// nudDailyTimes
			// 
			this.nudDailyTimes.Location = new System.Drawing.Point(246, 50);
			this.nudDailyTimes.Maximum = new decimal(new int[] {24, 0, 0, 0});
			this.nudDailyTimes.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.nudDailyTimes.Name = "nudDailyTimes";
			this.nudDailyTimes.Size = new System.Drawing.Size(45, 21);
			this.nudDailyTimes.TabIndex = 2;
			this.nudDailyTimes.Value = new decimal(new int[] {3, 0, 0, 0});
			// 
			// lblDosage
			// 
			this.lblDosage.AutoSize = true;
			this.lblDosage.Location = new System.Drawing.Point(300, 54);
			this.lblDosage.Name = "lblDosage";
			this.lblDosage.Text = "每次用量：";
			// 
			// nudDosage
			// 
			this.nudDosage.Location = new System.Drawing.Point(366, 50);
			this.nudDosage.Maximum = new decimal(new int[] {1000, 0, 0, 0});
			this.nudDosage.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.nudDosage.Name = "nudDosage";
			this.nudDosage.Size = new System.Drawing.Size(50, 21);
			this.nudDosage.TabIndex = 3;
			this.nudDosage.Value = new decimal(new int[] {1, 0, 0, 0});
			// 
			// lblQuantity
			// 
			this.lblQuantity.AutoSize = true;
			this.lblQuantity.Location = new System.Drawing.Point(424, 54);
			this.lblQuantity.Name = "lblQuantity";
			this.lblQuantity.Text = "数量：";
			// 
			// nudQuantity
			// 
			this.nudQuantity.Location = new System.Drawing.Point(466, 50);
			this.nudQuantity.Maximum = new decimal(new int[] {1000, 0, 0, 0});
			this.nudQuantity.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.nudQuantity.Name = "nudQuantity";
			this.nudQuantity.Size = new System.Drawing.Size(50, 21);
			this.nudQuantity.TabIndex = 4;
			this.nudQuantity.Value = new decimal(new int[] {1, 0, 0, 0});
			// 
			// btnAddLine
			// 
			this.btnAddLine.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.btnAddLine.Enabled = false;
			this.btnAddLine.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnAddLine.Location = new System.Drawing.Point(530, 18);
			this.btnAddLine.Name = "btnAddLine";
			this.btnAddLine.Size = new System.Drawing.Size(95, 25);
			this.btnAddLine.TabIndex = 5;
			this.btnAddLine.Text = "添加药品";
			this.btnAddLine.Click += new System.EventHandler(this.btnAddLine_Click);
			// 
			// btnRemoveLine
			// 
			this.btnRemoveLine.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.btnRemoveLine.Enabled = false;
			this.btnRemoveLine.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnRemoveLine.Location = new System.Drawing.Point(530, 48);
			this.btnRemoveLine.Name = "btnRemoveLine";
			this.btnRemoveLine.Size = new System.Drawing.Size(95, 25);
			this.btnRemoveLine.TabIndex = 6;
			this.btnRemoveLine.Text = "删除药品";
			this.btnRemoveLine.Click += new System.EventHandler(this.btnRemoveLine_Click);
			// 
			// grpMedicine
			// 
			this.grpMedicine.BackColor = System.Drawing.Color.AliceBlue;
			this.grpMedicine.Controls.Add(this.lblMedicine);
			this.grpMedicine.Controls.Add(this.cboMedicine);
			this.grpMedicine.Controls.Add(this.lblMedicineInfo);
			this.grpMedicine.Controls.Add(this.lblCommonUsage);
			this.grpMedicine.Controls.Add(this.cboCommonUsage);
			this.grpMedicine.Controls.Add(this.lblDailyTimes);
			this.grpMedicine.Controls.Add(this.nudDailyTimes);
			this.grpMedicine.Controls.Add(this.lblDosage);
			this.grpMedicine.Controls.Add(this.nudDosage);
			this.grpMedicine.Controls.Add(this.lblQuantity);
			this.grpMedicine.Controls.Add(this.nudQuantity);
			this.grpMedicine.Controls.Add(this.btnAddLine);
			this.grpMedicine.Controls.Add(this.btnRemoveLine);
			this.grpMedicine.Location = new System.Drawing.Point(8, 132);
			this.grpMedicine.Name = "grpMedicine";
			this.grpMedicine.Size = new System.Drawing.Size(640, 84);
			this.grpMedicine.TabStop = false;
			this.grpMedicine.Text = "处方药品";
			// 
			// dgdDetail
			// 
			this.dgdDetail.CaptionText = "处方明细";
			this.dgdDetail.DataMember = "";
			this.dgdDetail.Location = new System.Drawing.Point(8, 222);
			this.dgdDetail.Name = "dgdDetail";
			this.dgdDetail.ReadOnly = true;
			this.dgdDetail.Size = new System.Drawing.Size(640, 180);
			this.dgdDetail.TabIndex = 3;
			this.dgdDetail.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
																								   this.dgsDetail});
			// 
			// dgsDetail
			// 
			this.dgsDetail.DataGrid = this.dgdDetail;
			this.dgsDetail.MappingName = "t_PrescriptionDetail";
			this.dgsDetail.ReadOnly = true;
			this.dgsDetail.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
				NewColumn(new DataGridTextBoxColumnEx(), "MedicineName", "药品名称", 110),
				NewColumn(new DataGridTextBoxColumnEx(), "MedicineSpec", "规格", 90),
				NewColumn(new DataGridTextBoxColumnEx(), "CommomUsage", "用法", 70),
				NewColumn(new DataGridTextBoxColumnEx(), "DailyTimes", "每日次数", 60),
				NewColumn(new DataGridTextBoxColumnEx(), "DosageEverytime", "每次用量", 60),
				NewColumn(new DataGridTextBoxColumnEx(), "UnitName", "单位", 40),
				NewColumn(new DataGridDecimalColumn(), "UnitPrice", "单价", 60),
				NewColumn(new DataGridTextBoxColumnEx(), "Quantity", "数量", 40),
				NewColumn(new DataGridDecimalColumn(), "SubTotal", "金额", 70)});
			// 
			// lblSumTotal
			// 
			this.lblSumTotal.Font = new System.Drawing.Font("SimSun", 10.5F, System.Drawing.FontStyle.Bold);
			this.lblSumTotal.Location = new System.Drawing.Point(8, 414);
			this.lblSumTotal.Name = "lblSumTotal";
			this.lblSumTotal.Size = new System.Drawing.Size(300, 20);
			this.lblSumTotal.Text = "合计：0.00";
			// 
			// btnSave
			// 
			this.btnSave.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.btnSave.Enabled = false;
			this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnSave.Location = new System.Drawing.Point(484, 410);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(75, 25);
			this.btnSave.TabIndex = 4;
			this.btnSave.Text = "保 存";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCancel.Location = new System.Drawing.Point(572, 410);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 25);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "关 闭";
			// 
			// frmPrescriptionNew
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(656, 446);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.lblSumTotal);
			this.Controls.Add(this.dgdDetail);
			this.Controls.Add(this.grpMedicine);
			this.Controls.Add(this.grpDiagnosis);
			this.Controls.Add(this.patientInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmPrescriptionNew";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "门诊就诊";
			this.Load += new System.EventHandler(this.frmPrescriptionNew_Load);
			((System.ComponentModel.ISupportInitialize)(this.nudDailyTimes)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudDosage)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudQuantity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgdDetail)).EndInit();
			this.grpDiagnosis.ResumeLayout(false);
			this.grpMedicine.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Returns the same column object after setting its mapping, header and width; every column
		/// is forced read-only to match the read-only grid.
		/// </summary>
		internal static DataGridColumnStyle NewColumn(DataGridColumnStyle column, string mappingName, string headerText, int width)
		{
			column.MappingName = mappingName;
			column.HeaderText = headerText;
			column.Width = width;
			column.ReadOnly = true;
			return column;
		}

		private void frmPrescriptionNew_Load(object sender, System.EventArgs e)
		{
			try
			{
				// frmMainForm fills these caches on threads it does not wait for: whatever is not
				// there yet is read through the same business call.
				DiseasesEx diseases = (DiseasesEx)CacheDataManager.GetCacheData("t_Disease") ?? new Disease().GetDisease();
				_medicines = (MedicinesEx)CacheDataManager.GetCacheData("t_Medicine") ?? new Medicine().GetMedicine();
				CommonUsagesEx commonUsages = (CommonUsagesEx)CacheDataManager.GetCacheData("t_CommonUsage") ?? new Medicine.CommonUsage().GetCommonUsage();
				// A null source leaves its combo box unbound and empty, while the other lists
				// still bind.
				if (diseases != null)
				{
					Bind(this.cboDiagnosis1, diseases.t_Disease, "Name", "DiseaseID");
					// The second diagnosis may stay empty.
					DataTable diagnosis2 = diseases.t_Disease.Copy();
					// Copying keeps the blank row out of cboDiagnosis1's table; it sits at index 0
					// with ID 0, which is why btnSave_Click reads diagnosis two only when
					// SelectedIndex is above 0.
					DataRow none = diagnosis2.NewRow();
					none["DiseaseID"] = 0;
					none["Name"] = "";
					diagnosis2.Rows.InsertAt(none, 0);
					Bind(this.cboDiagnosis2, diagnosis2, "Name", "DiseaseID");
				}
				if (_medicines != null)
					Bind(this.cboMedicine, _medicines.t_Medicine, "Name", "MedicineID");
				if (commonUsages != null)
					Bind(this.cboCommonUsage, commonUsages.t_CommonUsage, "Name", "CommonUsageID");
			}
			catch (Exception error)
			{
				MessageProcess.ShowError(error.Message);
			}
		}

		/// <summary>
		/// SelectedItem becomes a DataRowView of the table, and SelectedValue returns the
		/// valueMember column.
		/// </summary>
		private static void Bind(ComboBox comboBox, DataTable table, string displayMember, string valueMember)
		{
			comboBox.DisplayMember = displayMember;
			comboBox.ValueMember = valueMember;
			comboBox.DataSource = table;
		}

		/// <summary>
		/// Shows the spec, unit and unit price of the picked medicine, with the price at two
		/// decimals (3.5 shows as 3.50), or clears the text when nothing is selected.
		/// </summary>
		private void cboMedicine_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Medicines.t_MedicineRow medicineRow = SelectedMedicine();
			this.lblMedicineInfo.Text = medicineRow == null ? "" :
				string.Format("规格：{0}  单位：{1}  单价：{2:0.00}", medicineRow.Spec, medicineRow.UnitName, medicineRow.UnitPrice);
		}

		private Medicines.t_MedicineRow SelectedMedicine()
		{
			// The cast to t_MedicineRow relies on cboMedicine being bound to
			// _medicines.t_Medicine.
			DataRowView view = this.cboMedicine.SelectedItem as DataRowView;
			return view == null ? null : (Medicines.t_MedicineRow)view.Row;
		}

		/// <summary>
		/// 找到病人：查找该病人在本医生处未使用的挂号，开始一张新处方
		/// </summary>
		private void patientInfo_GetPatientInfoCompleted()
		{
			try
			{
				// Unlike the other caches, t_User has no fallback call here; its first row is
				// taken as the prescribing user.
				UsersEx usersEx = (UsersEx)CacheDataManager.GetCacheData("t_User");
				Users.t_UserRow userRow = usersEx.t_User[0];
				DoctorsEx doctors = (DoctorsEx)CacheDataManager.GetCacheData("t_Doctor") ?? new User.Doctor().GetDoctor(userRow.UserID);
				Patients.t_PatientRow patientRow = this.patientInfo.PatientRow;

				RegistrationsEx registrations = new Registration().FindRegistration(patientRow.PatientID, userRow.UserID);
				// Only the first registration found is used; its ID goes to SavePrescriptions.
				_registrationID = registrations == null ? 0 : registrations.t_Registration[0].RegistrationID;

				_prescriptions = new PrescriptionsEx();
				_masterRow = _prescriptions.t_PrescriptionMaster.Newt_PrescriptionMasterRow();
				_masterRow.PatientID = patientRow.PatientID;
				_masterRow.PatientName = patientRow.Name;
				// Set now and again at save, because the checkbox can change while lines are being
				// added.
				_masterRow.FirstVisit = this.chkFirstVisit.Checked;
				_masterRow.PrescriberID = userRow.UserID;
				_masterRow.PrescriberName = userRow.Name;
				// The department comes from the first doctor row when there is one, otherwise from
				// the user row.
				if (doctors != null)
				{
					_masterRow.DepartmentID = doctors.t_Doctor[0].DepartmentID;
					_masterRow.DepartmentName = doctors.t_Doctor[0].DepartmentName;
				}
				else
				{
					_masterRow.DepartmentID = userRow.DepartmentID;
					_masterRow.DepartmentName = userRow.DepartmentName;
				}
				_masterRow.Status = (int)PrescriptionStatus.Submitted;
				// The master row is in its table before any detail line is added, and each line
				// carries _masterRow.RxID.
				_prescriptions.t_PrescriptionMaster.Addt_PrescriptionMasterRow(_masterRow);
				this.dgdDetail.SetDataBinding(_prescriptions, "t_PrescriptionDetail");
				ShowSumTotal();
				SetEditing(true);
			}
			catch (Exception error)
			{
				MessageProcess.ShowError(error.Message);
			}
		}

		private void patientInfo_GetPatientInfoFailed()
		{
			WaitForNextPatient();
		}

		private void SetEditing(bool editing)
		{
			this.btnAddLine.Enabled = editing;
			this.btnRemoveLine.Enabled = editing;
			this.btnSave.Enabled = editing;
		}

		private void ShowSumTotal()
		{
			// CalculateSumTotal runs over the whole dataset before SumTotal is read, so this must
			// follow every change to the detail rows.
			Prescription.CalculateSumTotal(_prescriptions);
			this.lblSumTotal.Text = "合计：" + _masterRow.SumTotal.ToString("0.00");
		}

		/// <summary>
		/// 添加药品
		/// </summary>
		private void btnAddLine_Click(object sender, System.EventArgs e)
		{
			Medicines.t_MedicineRow medicineRow = SelectedMedicine();
			if (medicineRow == null || this.cboCommonUsage.SelectedIndex < 0)
			{
				MessageProcess.ShowWarning("请选择药品和用法。");
				return;
			}
			short lineNumber = 1;
			foreach (Prescriptions.t_PrescriptionDetailRow row in _prescriptions.t_PrescriptionDetail)
				lineNumber = (short)Math.Max(lineNumber, row.LineNumber + 1);
			// Mono's read-only DataGrid does not follow the rows of the table it is bound to, and a first
			// row added to an empty table leaves it no current row for good: add unbound, bind again.
			this.dgdDetail.SetDataBinding(null, "");
			// DailyTimes is capped at 24 by its control, so the byte cast holds; the usage is
			// stored by its display text.
			_prescriptions.t_PrescriptionDetail.Addt_PrescriptionDetailRow(_masterRow.RxID, lineNumber, medicineRow.MedicineID,
				medicineRow.Name, medicineRow.Spec, (byte)this.nudDailyTimes.Value, (int)this.nudDosage.Value,
				this.cboCommonUsage.Text, medicineRow.UnitName, medicineRow.UnitPrice, (int)this.nudQuantity.Value, 0);
			this.dgdDetail.SetDataBinding(_prescriptions, "t_PrescriptionDetail");
			ShowSumTotal();
		}

		/// <summary>
		/// 删除当前药品
		/// </summary>
		private void btnRemoveLine_Click(object sender, System.EventArgs e)
		{
			// CurrentRowIndex is -1 when the grid has no current row, and it is also checked
			// against the row count before indexing.
			int index = this.dgdDetail.CurrentRowIndex;
			if (index < 0 || index >= _prescriptions.t_PrescriptionDetail.Count)
				return;
			// Every line was added in this session, so Delete drops it from the table instead of
			// leaving a deleted row; rebinding refreshes the grid as in btnAddLine_Click.
			_prescriptions.t_PrescriptionDetail[index].Delete();
			this.dgdDetail.SetDataBinding(_prescriptions, "t_PrescriptionDetail");
			ShowSumTotal();
		}

		/// <summary>
		/// 保存处方
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			// An empty prescription and a missing first diagnosis are both refused before anything
			// is written to the master row.
			if (_prescriptions.t_PrescriptionDetail.Count == 0)
			{
				MessageProcess.ShowWarning("处方中还没有药品。");
				return;
			}
			if (this.cboDiagnosis1.SelectedIndex < 0)
			{
				MessageProcess.ShowWarning("请选择诊断。");
				return;
			}
			try
			{
				_masterRow.FirstVisit = this.chkFirstVisit.Checked;
				_masterRow.Diagnosis1ID = Convert.ToInt32(this.cboDiagnosis1.SelectedValue);
				_masterRow.Diagnosis1Name = this.cboDiagnosis1.Text;
				// Index 0 is the blank row added in Load, so choosing it saves no second
				// diagnosis.
				if (this.cboDiagnosis2.SelectedIndex > 0)
				{
					_masterRow.Diagnosis2ID = Convert.ToInt32(this.cboDiagnosis2.SelectedValue);
					_masterRow.Diagnosis2Name = this.cboDiagnosis2.Text;
				}
				// On failure the dataset is kept, so the doctor can save again; only success moves
				// on to the next patient.
				if (new Prescription().SavePrescriptions(_prescriptions, _registrationID))
				{
					MessageProcess.ShowInformation("保存处方成功!");
					WaitForNextPatient();
				}
				else
					MessageProcess.ShowWarning("保存处方失败。");
			}
			catch (Exception error)
			{
				MessageProcess.ShowError(error.Message);
			}
		}

		/// <summary>
		/// Also runs after a failed patient lookup; the buttons are disabled before the control is
		/// told to wait, so no handler runs against the nulled fields.
		/// </summary>
		private void WaitForNextPatient()
		{
			_prescriptions = null;
			_masterRow = null;
			_registrationID = 0;
			this.dgdDetail.SetDataBinding(null, "");
			this.lblSumTotal.Text = "合计：0.00";
			SetEditing(false);
			this.patientInfo.WaitForFindNextPatient();
		}
	}
}
