/*
 * Loads the list of registration types into a typed dataset with one stored procedure call.
 */
using System.Data.SqlClient;
using HISClinic.DataModel;
using Microsoft.ApplicationBlocks.Data;
using HISClinic.DataServices.Database;



namespace HISClinic.DataServices
{
    public class RegistrationTypeMapper
    {
        #region SQL参数
        private const string PARAM_RegistrationTypeID = "@RegistrationTypeID";
        private const string PARAM_Name = "@Name";
        #endregion

        public RegistrationTypeMapper()
        {
        }


        /// <summary>
        /// 获取所挂号类别
        /// </summary>
        /// <returns></returns>
        public RegistrationTypesEx GetRegistrationType()
        {
             RegistrationTypesEx registrationTypes = new RegistrationTypesEx();
            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                // The single result set of ut_GetRegistrationType fills t_RegistrationType. No
                // parameters are sent, and the connection is disposed when the using block ends.
                SqlHelper.FillDataset(conn, "ut_GetRegistrationType", registrationTypes, new string[] { "t_RegistrationType" });
            }
            return registrationTypes;
        }
 
    }
}
