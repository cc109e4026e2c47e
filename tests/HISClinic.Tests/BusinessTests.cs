/*
 * Exercises the business layer against the restored HISClinic database. The tests cover login
 * results, adding and editing patients, lookup lists, registration and the full prescription flow.
 * That flow saves a prescription, which uses up a registration, and then bills it once. Helpers
 * here create patients and registrations that FormTests also reuses.
 */
using System;
using HISClinic.BLL;
using HISClinic.DataModel;
using Xunit;

namespace HISClinic.Tests
{
	/// <summary>
	/// Joins the "db" collection, so the restored database fixture is built first and these tests
	/// never run alongside other database tests.
	/// </summary>
	[Collection("db")]
	public class BusinessTests
	{
		/// <summary>
		/// Drops the leading four digits of the current tick count; the changing low digits keep
		/// card numbers distinct between calls.
		/// </summary>
		internal static string NewCard() => DateTime.Now.Ticks.ToString().Substring(4);

		/// <summary>
		/// Reads the patient back by card, because the database assigns PatientID and Age; callers
		/// need both.
		/// </summary>
		internal static Patients.t_PatientRow AddPatient(string card)
		{
			var row = new PatientsEx().t_Patient.Newt_PatientRow();
			row.CardNumber = card; row.Name = "测试"; row.Sex = false; row.BirthDate = new DateTime(1990, 3, 1);
			row.Telephone = ""; row.Mobile = "139"; row.Address = "上海";
			Assert.True(new Patient().AddPatientInfo(row));
			return (Patients.t_PatientRow)new Patient().FindPatientByCardNumber(card).t_Patient.Rows[0];
		}

		/// <summary>
		/// Fixed type 1, department 1 and registrar 2. The new ID is read back through
		/// FindRegistration, which finds only a registration not yet used by a prescription.
		/// </summary>
		internal static long Register(int patientID, int doctorID)
		{
			var row = new RegistrationsEx().t_Registration.Newt_RegistrationRow();
			row.PatientID = patientID; row.RegistrationTypeID = 1; row.DeparptmentID = 1; row.RegistrarID = 2; row.DoctorID = doctorID; row.Status = 0;
			Assert.True(new Registration().AddRegistration(row));
			return ((Registrations.t_RegistrationRow)new Registration().FindRegistration(patientID, doctorID).t_Registration.Rows[0]).RegistrationID;
		}

		[Fact]
		public void LoginTellsResultsApart()
		{
			// A wrong password still returns the user's dataset, while an unknown name returns
			// null; only result tells them apart.
			UsersEx user = new User().Login("doctor", "123456", out User.LoginResult result);
			Assert.Equal(User.LoginResult.Success, result);
			Assert.Equal((int)UsersEx.RoleEnum.Doctor, user.t_User[0].RoleID);
			Assert.Equal("内科", user.t_User[0].DepartmentName);
			Assert.NotNull(new User().Login("doctor", "bad", out result));
			Assert.Equal(User.LoginResult.InvalidPassword, result);
			Assert.Null(new User().Login("nobody", "123456", out result));
			Assert.Equal(User.LoginResult.InvalidLoginName, result);
		}

		[Fact]
		public void PatientAddRefusesUsedCardThenEdits()
		{
			string card = NewCard();
			Patients.t_PatientRow row = AddPatient(card);
			// Born 1 March 1990, so the age drops by one before this year's birthday; for example
			// on 10 February 2024 it is 2024-1990-1 = 33.
			Assert.Equal(DateTime.Today.Year - 1990 - (DateTime.Today < new DateTime(DateTime.Today.Year, 3, 1) ? 1 : 0), row.Age);
			var again = new PatientsEx().t_Patient.Newt_PatientRow();
			again.CardNumber = card; again.Name = "重复"; again.Sex = true;
			Assert.Equal("卡号已经存在！", Assert.Throws<ApplicationException>(() => new Patient().AddPatientInfo(again)).Message);
			row.Name = "改名"; row.Sex = true;
			Assert.True(new Patient().EditPatientInfo(row));
			Patients.t_PatientRow found = new Patient().FindPatientByCardNumber(card).t_Patient[0];
			Assert.Equal("改名", found.Name);
			Assert.True(found.Sex);
			Assert.Equal(0, new Patient().FindPatientByCardNumber("none").t_Patient.Count);
		}

		[Fact]
		public void ListsComeFromDatabase()
		{
			Assert.Equal("普通门诊", new RegistrationType().GetRegistrationType().t_RegistrationType[0].Name);
			Assert.Equal(5, new Department().GetDepartment().t_Department.Count);
			Assert.Equal(2, new User.Doctor().GetDoctor().t_Doctor.Count);
			Assert.Equal("外科", new User.Doctor().GetDoctor(5).t_Doctor[0].DepartmentName);
			// Doctor lookup by ID 1 yields null, while 5 is a surgeon; these checks rely on the
			// restored seed data.
			Assert.Null(new User.Doctor().GetDoctor(1));
			Assert.Equal("上呼吸道感染", new Disease().GetDisease().t_Disease[0].Name);
			Assert.Equal(12.5m, new Medicine().GetMedicine().t_Medicine[0].UnitPrice);
			Assert.Equal("口服", new Medicine.CommonUsage().GetCommonUsage().t_CommonUsage[0].Name);
		}

		[Fact]
		public void RegistrationFoundUntilUsed()
		{
			Patients.t_PatientRow patient = AddPatient(NewCard());
			// Null before registering, and null for doctor 5 afterwards: a registration matches
			// only its own patient and doctor.
			Assert.Null(new Registration().FindRegistration(patient.PatientID, 3));
			long id = Register(patient.PatientID, 3);
			Assert.True(id > 0);
			Assert.Null(new Registration().FindRegistration(patient.PatientID, 5));
		}

		/// <summary>
		/// Builds an unsaved prescription: one master row and two detail lines tied to the master's
		/// in-memory RxID.
		/// </summary>
		internal static PrescriptionsEx NewPrescription(Patients.t_PatientRow patient)
		{
			var rx = new PrescriptionsEx();
			var master = rx.t_PrescriptionMaster.Newt_PrescriptionMasterRow();
			master.PatientID = patient.PatientID; master.PatientName = patient.Name; master.FirstVisit = true;
			master.DepartmentID = 1; master.DepartmentName = "内科"; master.PrescriberID = 3; master.PrescriberName = "王医生";
			master.Diagnosis1ID = 1; master.Diagnosis1Name = "上呼吸道感染"; master.Status = (int)PrescriptionStatus.Submitted;
			rx.t_PrescriptionMaster.Addt_PrescriptionMasterRow(master);
			// Priced lines: 12.5 with quantity 2, and 3.2 with quantity 1.
			rx.t_PrescriptionDetail.Addt_PrescriptionDetailRow(master.RxID, 1, 1, "阿莫西林胶囊", "0.25g*24粒", 3, 1, "饭后口服", "盒", 12.5m, 2, 0);
			rx.t_PrescriptionDetail.Addt_PrescriptionDetailRow(master.RxID, 2, 2, "复方甘草片", "100片", 3, 2, "口服", "瓶", 3.2m, 1, 0);
			return rx;
		}

		[Fact]
		public void PrescriptionSavedTotalledAndBilledOnce()
		{
			Patients.t_PatientRow patient = AddPatient(NewCard());
			long registrationID = Register(patient.PatientID, 3);
			PrescriptionsEx rx = NewPrescription(patient);
			Assert.Equal(-1, rx.t_PrescriptionMaster[0].RxID);
			// Totals traced: 12.5×2 = 25 and 3.2×1 = 3.2, so SumTotal is 25 + 3.2 = 28.2.
			Prescription.CalculateSumTotal(rx);
			Assert.Equal(28.2m, rx.t_PrescriptionMaster[0].SumTotal);
			Assert.Equal(25m, rx.t_PrescriptionDetail[0].SubTotal);
			Assert.True(new Prescription().SavePrescriptions(rx, registrationID));
			// Saving with the registration ID uses it up, so it is no longer found.
			Assert.Null(new Registration().FindRegistration(patient.PatientID, 3));
			rx.AcceptChanges();
			// After AcceptChanges nothing is pending, so a second save reports false.
			Assert.False(new Prescription().SavePrescriptions(rx, 0));

			PrescriptionsEx unpaid = new Prescription().FindUnpaidPrescriptions(patient.PatientID);
			Assert.Equal(2, unpaid.t_PrescriptionDetail.Count);
			Assert.Equal("阿莫西林胶囊", unpaid.t_PrescriptionDetail[0].MedicineName);
			Prescription.CalculateSumTotal(unpaid);
			// The overload on the detail table returns the same 28.2 as the master total.
			Assert.Equal(28.2m, Prescription.CalculateSumTotal(unpaid.t_PrescriptionDetail));

			var masters = new Prescriptions.t_PrescriptionMasterRow[] { unpaid.t_PrescriptionMaster[0] };
			var bill = new BillOfPrescriptions().t_BillOfPrescritpion.Newt_BillOfPrescritpionRow();
			bill.PatientID = patient.PatientID; bill.CashierID = 4; bill.SumTotal = 28.2m;
			Assert.True(new BillOfPrescription().AddNewBillOfPrescription(masters, bill));
			// Billing marks the prescription paid, so none are unpaid; billing the same masters
			// again reports false.
			Assert.Null(new Prescription().FindUnpaidPrescriptions(patient.PatientID));
			Assert.False(new BillOfPrescription().AddNewBillOfPrescription(masters, bill));
		}
	}
}
