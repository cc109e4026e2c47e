/*
 * Subclass of Registrations that adds no members; its constructor does nothing.
 */
namespace HISClinic.DataModel {
    public class RegistrationsEx : Registrations {
        public RegistrationsEx() {
        }
    }
}
