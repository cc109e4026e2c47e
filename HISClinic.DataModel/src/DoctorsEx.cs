/*
 * Subclass of Doctors that adds no members; its constructor does nothing.
 */
namespace HISClinic.DataModel {
    public class DoctorsEx : Doctors {
        public DoctorsEx() {
        }
    }
}
