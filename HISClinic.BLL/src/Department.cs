/*
 * Reads the full department list through DepartmentMapper and turns an empty result into null.
 * Callers therefore test for null rather than for zero rows.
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
	public class Department
	{

		public Department()
		{ }

        /// <summary>
        /// Get all departments
        /// </summary>
        /// <returns></returns>
        public DepartmentsEx GetDepartment()
        {
            DepartmentsEx departmentsEx = new DepartmentMapper().GetDepartment();
            // Null means the t_Department table came back with no rows.
            return departmentsEx.t_Department.Rows.Count > 0 ? departmentsEx : null;
        }
	}
}
