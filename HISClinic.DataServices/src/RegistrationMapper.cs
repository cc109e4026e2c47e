/*
 * Reads and writes outpatient registration records through stored procedures. Insert and
 * FindRegistration each use their own connection from HISDBConfig. UseRegistration runs on the
 * connection and transaction supplied by the caller, so it commits or rolls back together with the
 * caller's other writes.
 */
using System.Data;
using System.Data.SqlClient;
using HISClinic.DataModel;
using Microsoft.ApplicationBlocks.Data;
using HISClinic.DataServices.Database;

namespace HISClinic.DataServices
{
    public class RegistrationMapper
    {
        #region SQL参数

        private const string PARAM_RegistrationID = "@RegistrationID";
        private const string PARAM_PatientID = "@PatientID";
        private const string PARAM_RegistrationTypeID = "@RegistrationTypeID";
        private const string PARAM_DeparptmentID = "@DeparptmentID";
        private const string PARAM_RegistrarID = "@RegistrarID";
        private const string PARAM_DoctorID = "@DoctorID";
        private const string PARAM_Status = "@Status";
        #endregion

        /// <summary>
        /// 插入一条门诊挂号记录
        /// </summary>
        /// <param name="registrationRow">门诊挂号记录</param>
        /// <returns></returns>
        public bool Insert(Registrations.t_RegistrationRow registrationRow)
        {
            SqlParameter[] sqlParams ={ new SqlParameter(PARAM_PatientID, registrationRow["PatientID"]),
                                        new SqlParameter(PARAM_RegistrationTypeID, registrationRow["RegistrationTypeID"]),
                                        new SqlParameter(PARAM_DeparptmentID, registrationRow["DeparptmentID"]),
                                        new SqlParameter(PARAM_RegistrarID, registrationRow["RegistrarID"]),
                                        new SqlParameter(PARAM_DoctorID, registrationRow["DoctorID"]),
                                        new SqlParameter(PARAM_Status, registrationRow["Status"])
										   };
            int affectedRows;
            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                // The six row values are passed to ut_RegistrationInsert through SqlHelper on the
                // configured connection; success means at least one affected row.
                affectedRows = SqlHelper.ExecuteNonQuery(conn, "ut_RegistrationInsert", sqlParams);
            }
            return (affectedRows > 0);
        }

        /// <summary>
        /// 根据病人查找有效的挂号记录
        /// </summary>
        /// <param name="patientID"></param>
        /// <param name="doctorID"></param>
        /// <returns></returns>
        public RegistrationsEx FindRegistration(int patientID,int doctorID)
        {
            SqlParameter[] sqlParams ={ new SqlParameter(PARAM_PatientID, patientID),
                                      new SqlParameter(PARAM_DoctorID, doctorID) };

            RegistrationsEx registrations = new RegistrationsEx();
            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                // The procedure receives the patient and doctor IDs, and its result set fills
                // t_Registration; an empty table means nothing matched.
                SqlHelper.FillDataset(conn, CommandType.StoredProcedure, "ut_FindRegistrationByPatientIDAndDoctorID", registrations, new string[] { "t_Registration" }, sqlParams);
            }
            return registrations;
        }

        /// <summary>
        /// Runs ut_UseRegistration inside the caller's transaction and reports whether any row was
        /// affected. SavePrescription treats false as a failure and rolls back its inserts.
        /// </summary>
        internal bool UseRegistration(long registrationID, SqlTransaction tran)
        {
            SqlParameter sqlParam = new SqlParameter(PARAM_RegistrationID, registrationID);

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "ut_UseRegistration";
            cmd.Parameters.Add(sqlParam);
            return (cmd.ExecuteNonQuery() > 0);
        }
    }
}
