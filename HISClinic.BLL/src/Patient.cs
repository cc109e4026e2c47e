/*
 * Handles patient registration and lookup keyed by card number, going through PatientMapper for
 * every read and write. Before inserting, AddPatientInfo looks the card number up through the
 * private IsCardNumberExists, so a duplicate card number is refused with an exception rather than
 * a false result. Editing does not run that check. The card-number search returns the mapper's
 * dataset as it is, even when it holds no rows.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using HISClinic.DataServices;
using HISClinic.DataModel;

namespace HISClinic.BLL
{
    public class Patient
    {
        public Patient()
        { }

        /// <summary>
        /// Add a new patient
        /// </summary>
        /// <param name="patientRow"></param>
        /// <returns></returns>
        public bool AddPatientInfo(Patients.t_PatientRow patientRow)
        {
            // A duplicate card number throws ApplicationException; false can only come from the
            // mapper's Insert.
            if (!IsCardNumberExists(patientRow.CardNumber))
                return new PatientMapper().Insert(patientRow);
            else
                throw new ApplicationException("卡号已经存在！");
        }

        /// <summary>
        /// Modify exsisting patient
        /// </summary>
        /// <param name="patientRow"></param>
        /// <returns></returns>
        public bool EditPatientInfo(Patients.t_PatientRow patientRow)
        {
             // No card-number lookup happens here; the row goes straight to the mapper's Update.
             return new PatientMapper().Update(patientRow);
        }

        /// <summary>
        /// Find a patient by card number
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <returns>PatientsEx</returns>
        public PatientsEx FindPatientByCardNumber(string cardNumber)
        {
            // The dataset comes back even with zero rows, so callers check t_Patient.Count rather
            // than null.
            return new PatientMapper().FindPatientByCardNumber(cardNumber);
        }

        /// <summary>
        /// Check the cardNumber 
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <returns></returns>
        private bool IsCardNumberExists(string cardNumber)
        {
            PatientsEx patientsEx = new PatientMapper().FindPatientByCardNumber(cardNumber);
            // One matching row is enough to count the card number as taken.
            if (patientsEx.t_Patient.Count > 0)
                return true;
            else
                return false;
        }

    }
}
