/*
 * Creates registrations and finds them by patient and doctor, passing each request straight to a
 * new RegistrationMapper. Insert success is whatever the mapper reports. The search turns an empty
 * t_Registration table into null, so callers must test for null.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using HISClinic.DataModel;
using HISClinic.DataServices;

namespace HISClinic.BLL
{
    public class Registration
    {

        public Registration()
        { }

        /// <summary>
        /// Add a new registration to registration
        /// </summary>
        /// <param name="registrationRow"></param>
        /// <returns></returns>
        public bool AddRegistration(Registrations.t_RegistrationRow registrationRow)
        {
            return new RegistrationMapper().Insert(registrationRow);
        }

        /// <summary>
        /// Find registrations by patient and doctor
        /// </summary>
        /// <param name="patientID"></param>
        /// <param name="doctorID"></param>
        /// <returns></returns>
        public RegistrationsEx FindRegistration(int patientID, int doctorID)
        {
            RegistrationsEx registrationsEx = new RegistrationMapper().FindRegistration(patientID, doctorID);
            // Both IDs go to the mapper together; the result is null when no registration matches
            // that patient and doctor pair.
            return registrationsEx.t_Registration.Count > 0 ? registrationsEx : null;
        }

    }
}
