/*
 * Empty subclass of Departments; DepartmentMapper fills its instances with query results.
 */
namespace HISClinic.DataModel {
    public class DepartmentsEx : Departments {
        public DepartmentsEx() {
        }
    }
}
