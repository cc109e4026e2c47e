/*
 * Loads every department through the ut_GetDepartment stored procedure and returns the results as
 * a new DepartmentsEx dataset.
 */
using System.Data.SqlClient;
using HISClinic.DataModel;
using Microsoft.ApplicationBlocks.Data;
using HISClinic.DataServices.Database;

namespace HISClinic.DataServices
{
    public class DepartmentMapper
    {
        public DepartmentMapper()
        {
        }

        /// <summary>
        /// 获取所有科室
        /// </summary>
        /// <returns></returns>
        public DepartmentsEx GetDepartment()
        {
            DepartmentsEx departments = new DepartmentsEx();
            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                // The first result set fills the t_Department table, and the using block disposes
                // the connection once filling ends.
                SqlHelper.FillDataset(conn, "ut_GetDepartment", departments, new string[] { "t_Department" });
            }
            return departments;
        }
    }
}
