/*
 * Drives the real WinForms screens against the restored database. Login caches the user under
 * "t_User", which the forms read, and Open shows each form and pumps messages so Load handlers run
 * first. Expected user messages are compared in order, then results are checked through the
 * business layer.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using HISClinic.BLL;
using HISClinic.DataModel;
using HISClinic.UIProcess;
using HISClinic.UIProcess.ColumnStyles;
using Xunit;

namespace HISClinic.Tests
{
	[Collection("db")]
	public class FormTests
	{
		static void Login(string name)
		{
			// Caches the result whatever it is, so an unknown user name caches null.
			CacheDataManager.SetCacheData("t_User", new User().Login(name, "123456", out User.LoginResult result));
		}

		static T Open<T>(T form) where T : Form
		{
			form.Show();
			// Lets the Load handler and bindings run before the test touches controls.
			Application.DoEvents();
			return form;
		}

		[Fact]
		public void LoginCachesUserOnlyOnSuccess()
		{
			// Clears the cache first, so the later null check proves failed logins store nothing.
			CacheDataManager.Remove("t_User");
			using (var ui = new Ui())
			using (var form = Open(new frmLogin()))
			{
				// Empty name, unknown name, then wrong password: three failures, each with its own
				// message and none caching a user.
				Ui.Click(form, "btnOK");
				Ui.Get<TextBox>(form, "txtLoginName").Text = "nobody";
				Ui.Click(form, "btnOK");
				Ui.Get<TextBox>(form, "txtLoginName").Text = "cashier";
				Ui.Get<TextBox>(form, "txtPassword").Text = "wrong";
				Ui.Click(form, "btnOK");
				Assert.Equal(new[] { "用户名不能为空值。", "该用户不存在，请重新输入。", "密码错误，请重新输入。" }, ui.Messages);
				Assert.Null(CacheDataManager.GetCacheData("t_User"));
				Ui.Get<TextBox>(form, "txtPassword").Text = "123456";
				Ui.Click(form, "btnOK");
				Assert.Equal(DialogResult.OK, form.DialogResult);
				Assert.Equal("赵收费", ((UsersEx)CacheDataManager.GetCacheData("t_User")).t_User[0].Name);
			}
		}

		[Fact]
		public void RoleChoosesScreenAndAdministratorSwitches()
		{
			Login("admin");
			using (var form = new frmMainForm())
			{
				// Admin gets the registration toolbar and a switch menu. Switching to cashier
				// swaps toolbars, and rerunning setup as doctor shows the department and two
				// menus.
				Ui.Call(form, "SettingUIAndLoadCacheData");
				Assert.True(form.Controls.Contains(Ui.Get<ToolBar>(form, "tlbRegistrationTop")));
				Assert.Equal("[&T].切换", form.Menu.MenuItems[1].Text);
				Ui.Call(form, "mitmShowCashierUI_Click", null, EventArgs.Empty);
				Assert.True(form.Controls.Contains(Ui.Get<ToolBar>(form, "tlbBillOfPrescriptionTop")));
				Assert.False(form.Controls.Contains(Ui.Get<ToolBar>(form, "tlbRegistrationTop")));
				Login("doctor");
				Ui.Call(form, "SettingUIAndLoadCacheData");
				Assert.Equal("内科", Ui.Get<StatusBarPanel>(form, "pnlDepartmentName").Text);
				Assert.Equal(2, form.Menu.MenuItems.Count);
			}
		}

		[Fact]
		public void NewPatientSavedThenSameCardRefused()
		{
			string card = BusinessTests.NewCard();
			using (var ui = new Ui())
			using (var form = Open(new frmPatientNew()))
			{
				// Same card entered twice: the first save succeeds and the second is refused.
				for (int i = 0; i < 2; i++)
				{
					Ui.Get<TextBox>(form, "txtCardNumber").Text = card;
					Ui.Get<TextBox>(form, "txtName").Text = "新病人";
					Ui.Get<RadioButton>(form, "rdoFemale").Checked = true;
					Ui.Get<DateTimePicker>(form, "dtpBirthDate").Value = new DateTime(1975, 6, 1);
					Ui.Click(form, "btnSave");
				}
				Assert.Equal(new[] { "注册病人信息成功!", "卡号已经存在！" }, ui.Messages);
				Patients.t_PatientRow row = new Patient().FindPatientByCardNumber(card).t_Patient[0];
				// Choosing rdoFemale stores Sex as false.
				Assert.False(row.Sex);
				Assert.Equal(new DateTime(1975, 6, 1), row.BirthDate);
			}
		}

		[Fact]
		public void EditPatientFindsByCardAndSaves()
		{
			string card = BusinessTests.NewCard();
			BusinessTests.AddPatient(card);
			using (var ui = new Ui())
			using (var form = Open(new frmPatientEdit()))
			{
				Ui.Get<TextBox>(form, "txtCardNumber").Text = card;
				Ui.Click(form, "btnFindPatient");
				Assert.Equal("测试", Ui.Get<TextBox>(form, "txtName").Text);
				Ui.Get<TextBox>(form, "txtAddress").Text = "广州";
				Ui.Click(form, "btnSave");
				Assert.Equal(new[] { "保存病人信息成功!" }, ui.Messages);
			}
			Assert.Equal("广州", new Patient().FindPatientByCardNumber(card).t_Patient[0].Address);
		}

		[Fact]
		public void RegistrationSavedForFoundPatient()
		{
			// Logging in as registrar is what makes RegistrarID 2 below.
			Login("registrar");
			Patients.t_PatientRow patient = BusinessTests.AddPatient(BusinessTests.NewCard());
			using (var ui = new Ui())
			using (var form = Open(new frmRegistrationNew()))
			{
				// An unknown card raises the lookup's failed event, so Save stays disabled.
				Ui.EnterCard(form, "no-such-card");
				Assert.False(Ui.Get<Button>(form, "btnSave").Enabled);
				Ui.EnterCard(form, patient.CardNumber);
				Assert.True(Ui.Get<Button>(form, "btnSave").Enabled);
				// Index 1 is the second department. Its filtered doctor list starts with 陈医生, so
				// the registration lands under doctor 5 and department 2.
				Ui.Get<ComboBox>(form, "cboDepartment").SelectedIndex = 1;
				Assert.Equal("陈医生", Ui.Get<ComboBox>(form, "cboDoctor").Text);
				Ui.Click(form, "btnSave");
				Assert.Equal(new[] { "未能找到持有该卡的病人信息。", "挂号成功!" }, ui.Messages);
			}
			Registrations.t_RegistrationRow row = new Registration().FindRegistration(patient.PatientID, 5).t_Registration[0];
			Assert.Equal(2, row.RegistrarID);
			Assert.Equal(2, row.DeparptmentID);
		}

		[Fact]
		public void PrescriptionSavedThenBilled()
		{
			Patients.t_PatientRow patient = BusinessTests.AddPatient(BusinessTests.NewCard());
			BusinessTests.Register(patient.PatientID, 3);
			Login("doctor");
			// Removes any "t_Doctor" cache entry left by earlier tests before the prescription
			// form opens.
			CacheDataManager.Remove("t_Doctor");
			using (var ui = new Ui())
			using (var form = Open(new frmPrescriptionNew()))
			{
				Ui.EnterCard(form, patient.CardNumber);
				// The first save with no lines only warns.
				Ui.Click(form, "btnSave");
				Ui.Get<NumericUpDown>(form, "nudQuantity").Value = 2;
				Ui.Click(form, "btnAddLine");
				Ui.Get<ComboBox>(form, "cboMedicine").SelectedIndex = 2;
				Ui.Click(form, "btnAddLine");
				Ui.Get<ComboBox>(form, "cboMedicine").SelectedIndex = 3;
				Ui.Click(form, "btnAddLine");
				// Three lines are added and the last removed. The displayed 43.60 covers the two
				// that remain, and the cashier screen later shows the same amount.
				Ui.Click(form, "btnRemoveLine");
				Assert.Equal("合计：43.60", Ui.Get<Label>(form, "lblSumTotal").Text);
				Ui.Click(form, "btnSave");
				Assert.Equal(new[] { "处方中还没有药品。", "保存处方成功!" }, ui.Messages);
			}
			// Saving the prescription used up the registration.
			Assert.Null(new Registration().FindRegistration(patient.PatientID, 3));

			Login("cashier");
			using (var ui = new Ui())
			using (var form = Open(new frmBillOfPrescriptionNew()))
			{
				Ui.EnterCard(form, patient.CardNumber);
				// Pumps pending messages once more before reading the total.
				Application.DoEvents();
				Assert.Equal("应收金额：43.60", Ui.Get<Label>(form, "lblSumTotal").Text);
				var unpaid = Ui.Get<PrescriptionsEx>(form, "_prescriptions");
				Assert.Equal("王医生", unpaid.t_PrescriptionMaster[0].PrescriberName);
				Assert.Equal("内科", unpaid.t_PrescriptionMaster[0].DepartmentName);
				Assert.Equal(2, unpaid.t_PrescriptionDetail.Count);
				Ui.Click(form, "btnBill");
				// After billing, the same card finds nothing unpaid.
				Ui.EnterCard(form, patient.CardNumber);
				Assert.Equal(new[] { "收费成功!", "该病人没有未收费的处方。" }, ui.Messages);
			}
			Assert.Null(new Prescription().FindUnpaidPrescriptions(patient.PatientID));
		}

		[Fact]
		public void PrescriptionRemovesLinePickedInGrid()
		{
			Patients.t_PatientRow patient = BusinessTests.AddPatient(BusinessTests.NewCard());
			BusinessTests.Register(patient.PatientID, 3);
			Login("doctor");
			using (var form = Open(new frmPrescriptionNew()))
			{
				Ui.EnterCard(form, patient.CardNumber);
				Ui.Click(form, "btnAddLine");
				Ui.Get<ComboBox>(form, "cboMedicine").SelectedIndex = 3;
				Ui.Click(form, "btnAddLine");
				// Removal acts on the grid's current row: row 1 goes, leaving the amoxicillin line
				// at quantity 1, so the total is 12.50.
				Ui.Get<DataGrid>(form, "dgdDetail").CurrentRowIndex = 1;
				Ui.Click(form, "btnRemoveLine");
				var detail = Ui.Get<PrescriptionsEx>(form, "_prescriptions").t_PrescriptionDetail;
				Assert.Equal(1, detail.Count);
				Assert.Equal("阿莫西林胶囊", detail[0].MedicineName);
				Assert.Equal("合计：12.50", Ui.Get<Label>(form, "lblSumTotal").Text);
			}
		}

		/// <summary>
		/// Only true has a translation, so painting the null row and the false row must not throw;
		/// the test passes if DrawToBitmap completes.
		/// </summary>
		[Fact]
		public void FirstVisitColumnPaintsValueWithNoTranslation()
		{
			var table = new DataTable("t_PrescriptionMaster");
			table.Columns.Add("FirstVisit", typeof(bool));
			table.Rows.Add(DBNull.Value);
			table.Rows.Add(false);
			var column = new DataGridBoolColumnEx { MappingName = "FirstVisit" };
			column.Translation.Add(true, "初诊");
			var style = new DataGridTableStyle { MappingName = "t_PrescriptionMaster" };
			style.GridColumnStyles.Add(column);
			var grid = new DataGrid { Size = new Size(200, 80) };
			grid.TableStyles.Add(style);
			grid.DataSource = table;
			using (var form = new Form())
			using (var bitmap = new Bitmap(200, 80))
			{
				form.Controls.Add(grid);
				Open(form);
				grid.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 80));
			}
		}
	}
}
