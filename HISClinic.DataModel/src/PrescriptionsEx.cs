/*
 * Empty subclass of Prescriptions; the billing screen holds unpaid prescriptions in it.
 */
namespace HISClinic.DataModel {
    public class PrescriptionsEx : Prescriptions {
        public PrescriptionsEx() {
        }
    }
}
