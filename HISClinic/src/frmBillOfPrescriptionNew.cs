/*
 * Outpatient billing screen. When the patientInfo control finds a patient, the form loads that
 * patient's unpaid prescriptions into two grids, totals the detail lines and enables the bill
 * button. Billing writes one bill for all loaded prescriptions, with the logged-in user as
 * cashier, then clears the screen for the next patient. _prescriptions and _sumTotal carry the
 * loaded state from lookup to billing, and WaitForNextPatient resets both.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using HISClinic.BLL;
using HISClinic.DataModel;
using HISClinic.UIProcess;
using HISClinic.UIProcess.ColumnStyles;

namespace HISClinic
{
	/// <summary>
	/// 门诊收费：对病人尚未收费的处方收费
	/// </summary>
	public class frmBillOfPrescriptionNew : System.Windows.Forms.Form
	{
		private HISClinic.Controls.PatientInfo patientInfo;
		private System.Windows.Forms.DataGrid dgdMaster;
		private System.Windows.Forms.DataGridTableStyle dgsMaster;
		private System.Windows.Forms.DataGrid dgdDetail;
		private System.Windows.Forms.DataGridTableStyle dgsDetail;
		private System.Windows.Forms.Label lblSumTotal;
		private System.Windows.Forms.Button btnBill;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set only by a successful lookup; btnBill is enabled only while this holds data.
		/// </summary>
		private PrescriptionsEx _prescriptions;
		/// <summary>
		/// Total of the detail lines taken at lookup time; the bill uses this stored value, not a
		/// fresh sum.
		/// </summary>
		private decimal _sumTotal;

		public frmBillOfPrescriptionNew()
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
			this.dgdMaster = new System.Windows.Forms.DataGrid();
			this.dgsMaster = new System.Windows.Forms.DataGridTableStyle();
			this.dgdDetail = new System.Windows.Forms.DataGrid();
			this.dgsDetail = new System.Windows.Forms.DataGridTableStyle();
			this.lblSumTotal = new System.Windows.Forms.Label();
			this.btnBill = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			DataGridBoolColumnEx colFirstVisit = new DataGridBoolColumnEx();
			((System.ComponentModel.ISupportInitialize)(this.dgdMaster)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgdDetail)).BeginInit();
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
			// dgdMaster
			// 
			this.dgdMaster.CaptionText = "未收费处方";
			this.dgdMaster.DataMember = "";
			this.dgdMaster.Location = new System.Drawing.Point(8, 78);
			this.dgdMaster.Name = "dgdMaster";
			this.dgdMaster.ReadOnly = true;
			this.dgdMaster.Size = new System.Drawing.Size(560, 130);
			this.dgdMaster.TabIndex = 1;
			this.dgdMaster.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
																								   this.dgsMaster});
			// 
			// dgsMaster
			// 
			colFirstVisit.Translation.Add(true, "初诊");
			colFirstVisit.Translation.Add(false, "复诊");
			this.dgsMaster.DataGrid = this.dgdMaster;
			this.dgsMaster.MappingName = "t_PrescriptionMaster";
			this.dgsMaster.ReadOnly = true;
			this.dgsMaster.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
				frmPrescriptionNew.NewColumn(new DataGridTextBoxColumnEx(), "RxID", "处方号", 60),
				frmPrescriptionNew.NewColumn(new DataGridTextBoxColumnEx(), "PrescriberName", "开方医生", 90),
				frmPrescriptionNew.NewColumn(new DataGridTextBoxColumnEx(), "DepartmentName", "科室", 90),
				frmPrescriptionNew.NewColumn(colFirstVisit, "FirstVisit", "初诊/复诊", 70),
				frmPrescriptionNew.NewColumn(new DataGridTextBoxColumnEx(), "Diagnosis1Name", "诊断", 120),
				frmPrescriptionNew.NewColumn(new DataGridDecimalColumn(), "SumTotal", "金额", 80)});
			// 
			// dgdDetail
			// 
			this.dgdDetail.CaptionText = "处方明细";
			this.dgdDetail.DataMember = "";
			this.dgdDetail.Location = new System.Drawing.Point(8, 214);
			this.dgdDetail.Name = "dgdDetail";
			this.dgdDetail.ReadOnly = true;
			this.dgdDetail.Size = new System.Drawing.Size(560, 150);
			this.dgdDetail.TabIndex = 2;
			this.dgdDetail.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
																								   this.dgsDetail});
			// 
			// dgsDetail
			// 
			this.dgsDetail.DataGrid = this.dgdDetail;
			this.dgsDetail.MappingName = "t_PrescriptionDetail";
			this.dgsDetail.ReadOnly = true;
			this.dgsDetail.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
				frmPrescriptionNew.NewColumn(new DataGridTextBoxColumnEx(), "RxID", "处方号", 60),
				frmPrescriptionNew.NewColumn(new DataGridTextBoxColumnEx(), "MedicineName", "药品名称", 120),
				frmPrescriptionNew.NewColumn(new DataGridTextBoxColumnEx(), "MedicineSpec", "规格", 90),
				frmPrescriptionNew.NewColumn(new DataGridTextBoxColumnEx(), "UnitName", "单位", 50),
				frmPrescriptionNew.NewColumn(new DataGridDecimalColumn(), "UnitPrice", "单价", 70),
				frmPrescriptionNew.NewColumn(new DataGridTextBoxColumnEx(), "Quantity", "数量", 50),
				frmPrescriptionNew.NewColumn(new DataGridDecimalColumn(), "SubTotal", "金额", 80)});
			// 
			// lblSumTotal
			// 
			this.lblSumTotal.Font = new System.Drawing.Font("SimSun", 10.5F, System.Drawing.FontStyle.Bold);
			this.lblSumTotal.Location = new System.Drawing.Point(8, 376);
			this.lblSumTotal.Name = "lblSumTotal";
			this.lblSumTotal.Size = new System.Drawing.Size(300, 20);
			this.lblSumTotal.Text = "应收金额：0.00";
			// 
			// btnBill
			// 
			this.btnBill.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.btnBill.Enabled = false;
			this.btnBill.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnBill.Location = new System.Drawing.Point(404, 372);
			this.btnBill.Name = "btnBill";
			this.btnBill.Size = new System.Drawing.Size(75, 25);
			this.btnBill.TabIndex = 3;
			this.btnBill.Text = "收 费";
			this.btnBill.Click += new System.EventHandler(this.btnBill_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCancel.Location = new System.Drawing.Point(492, 372);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 25);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "关 闭";
			// 
			// frmBillOfPrescriptionNew
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(576, 406);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnBill);
			this.Controls.Add(this.lblSumTotal);
			this.Controls.Add(this.dgdDetail);
			this.Controls.Add(this.dgdMaster);
			this.Controls.Add(this.patientInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmBillOfPrescriptionNew";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "门诊收费";
			((System.ComponentModel.ISupportInitialize)(this.dgdMaster)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgdDetail)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// 找到病人：列出其未收费的处方
		/// </summary>
		private void patientInfo_GetPatientInfoCompleted()
		{
			try
			{
				// A null result stands for no unpaid prescriptions, and the screen is reset at
				// once.
				_prescriptions = new Prescription().FindUnpaidPrescriptions(this.patientInfo.PatientRow.PatientID);
				if (_prescriptions == null)
				{
					MessageProcess.ShowInformation("该病人没有未收费的处方。");
					WaitForNextPatient();
					return;
				}
				Prescription.CalculateSumTotal(_prescriptions);
				_sumTotal = Prescription.CalculateSumTotal(_prescriptions.t_PrescriptionDetail);
				// The member names match the table styles' MappingName values, so the designer's
				// column layouts apply.
				this.dgdMaster.SetDataBinding(_prescriptions, "t_PrescriptionMaster");
				this.dgdDetail.SetDataBinding(_prescriptions, "t_PrescriptionDetail");
				this.lblSumTotal.Text = "应收金额：" + _sumTotal.ToString("0.00");
				this.btnBill.Enabled = true;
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

		/// <summary>
		/// 收费
		/// </summary>
		private void btnBill_Click(object sender, System.EventArgs e)
		{
			try
			{
				// frmLogin stores the logged-in user under this key, and row 0 is used as the
				// cashier. If the cache is empty, the access fails and the error message below is
				// shown.
				UsersEx usersEx = (UsersEx)CacheDataManager.GetCacheData("t_User");
				BillOfPrescriptions.t_BillOfPrescritpionRow billRow = new BillOfPrescriptions().t_BillOfPrescritpion.Newt_BillOfPrescritpionRow();
				billRow.PatientID = this.patientInfo.PatientRow.PatientID;
				billRow.CashierID = usersEx.t_User[0].UserID;
				billRow.SumTotal = _sumTotal;
				// Every loaded master row goes into the bill; for example, three unpaid
				// prescriptions give a three-element array.
				Prescriptions.t_PrescriptionMasterRow[] masterRows = new Prescriptions.t_PrescriptionMasterRow[_prescriptions.t_PrescriptionMaster.Count];
				_prescriptions.t_PrescriptionMaster.Rows.CopyTo(masterRows, 0);
				if (new BillOfPrescription().AddNewBillOfPrescription(masterRows, billRow))
					MessageProcess.ShowInformation("收费成功!");
				else
					MessageProcess.ShowWarning("收费失败，处方可能已经收费。");
				// Success and a false result both reset the screen. An exception leaves the data
				// loaded, so billing can be tried again.
				WaitForNextPatient();
			}
			catch (Exception error)
			{
				MessageProcess.ShowError(error.Message);
			}
		}

		private void WaitForNextPatient()
		{
			_prescriptions = null;
			_sumTotal = 0;
			this.dgdMaster.SetDataBinding(null, "");
			this.dgdDetail.SetDataBinding(null, "");
			this.lblSumTotal.Text = "应收金额：0.00";
			this.btnBill.Enabled = false;
			this.patientInfo.WaitForFindNextPatient();
		}
	}
}
