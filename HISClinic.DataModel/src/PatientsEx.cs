/*
 * Empty subclass of Patients, used for patient lookups and for new patient rows.
 */
namespace HISClinic.DataModel {
    public class PatientsEx : Patients {
        public PatientsEx() {
        }
    }
}
