/*
 * Reads user and doctor records through stored procedures into typed data sets or a scalar value.
 * Each public method builds its parameters, opens a connection in a using block so it is disposed
 * after the one call, and returns the result; nothing is shared between calls, so they can be made
 * in any order. The nested Doctor class uses no state of the outer class.
 */
using System.Data;
using System.Data.SqlClient;
using HISClinic.DataModel;
using Microsoft.ApplicationBlocks.Data;
using HISClinic.DataServices.Database;

namespace HISClinic.DataServices
{
    public class UserMapper
    {
        #region SQL参数
        private const string PARAM_UserID = "@UserID";
        private const string PARAM_LoginName = "@LoginName";
        private const string PARAM_Password = "@Password";
        #endregion

        public UserMapper()
        {
        }

        /// <summary>
        /// 根据登录代码查找用户
        /// </summary>
        /// <param name="loginName">登录代码</param>
        /// <returns></returns>
        public UsersEx FindUser(string loginName)
        {
            // A fresh set is created on every call, so an unknown login name returns a set whose
            // t_User table has no rows, not null.
            UsersEx users = new UsersEx();
            SqlParameter[] sqlParams ={ new SqlParameter(PARAM_LoginName, loginName) };

            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                // The first result set of the procedure is loaded into the t_User table named
                // here.
                SqlHelper.FillDataset(conn, CommandType.StoredProcedure, "ut_FindUserByLoginName", users, new string[] { "t_User" }, sqlParams);
            }
            return users;
        }

       

        /// <summary>
        /// 根据UserID读取密码
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public byte[] GetPassword(int userID)
        {
            SqlParameter[] sqlParams ={ new SqlParameter(PARAM_UserID, userID) };
            object retVal;
            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                retVal = SqlHelper.ExecuteScalar(conn, CommandType.StoredProcedure, "ut_GetPassword", sqlParams);
            }
            // A null result casts to a null array, while a DBNull value would make this cast
            // throw.
            return (byte[])retVal;
        }

        #region 医生

        /// <summary>
        /// Instantiated on its own; it only reads doctor data and holds no fields beyond its
        /// parameter name.
        /// </summary>
        public class Doctor
        {
            #region SQL参数
            private const string PARAM_DoctorID = "@DoctorID";
            #endregion

            public Doctor()
            {
            }

            /// <summary>
            /// 获取医生
            /// </summary>
            /// <returns></returns>
            public DoctorsEx GetDoctor()
            {
                DoctorsEx doctors = new DoctorsEx();
                using (SqlConnection conn = HISDBConfig.GetNewConnection())
                {
                    // Without parameters, every row the procedure returns goes into t_Doctor.
                    SqlHelper.FillDataset(conn, "ut_GetDoctor", doctors, new string[] { "t_Doctor" });
                }
                return doctors;
            }


            /// <summary>
            /// 根据DoctorID读取记录集
            /// </summary>
            /// <param name="doctorID"></param>
            /// <returns></returns>
            public DoctorsEx GetDoctor(int doctorID)
            {
                DoctorsEx doctors = new DoctorsEx();

                SqlParameter[] sqlParams ={ new SqlParameter(PARAM_DoctorID, doctorID) };
                using (SqlConnection conn = HISDBConfig.GetNewConnection())
                {

                    // Same table as the parameterless overload, so callers read results the same
                    // way whichever one they use.
                    SqlHelper.FillDataset(conn, "ut_GetDoctorByDoctorID", doctors, new string[] { "t_Doctor" }, sqlParams);
                }
                return doctors;
            }


        }

        #endregion


       
    }
}
