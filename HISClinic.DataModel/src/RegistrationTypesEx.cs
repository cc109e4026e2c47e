/*
 * Subclass of RegistrationTypes that adds no members; its constructor does nothing.
 */
namespace HISClinic.DataModel {
    public class RegistrationTypesEx : RegistrationTypes {
        public RegistrationTypesEx() {
        }
    }
}
