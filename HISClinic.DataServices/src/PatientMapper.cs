/*
 * Writes and looks up patient records through stored procedures. Insert and Update both build
 * their parameters from one row with GetParameters, differing only in whether PatientID leads the
 * list. Both report success from the affected-row count. FindPatientByCardNumber fills a
 * PatientsEx with whatever rows ut_FindPatientByCardNumber returns, which may be none.
 */
using System.Data;
using System.Data.SqlClient;
using HISClinic.DataModel;
using Microsoft.ApplicationBlocks.Data;
using HISClinic.DataServices.Database;

namespace HISClinic.DataServices
{
    public class PatientMapper
    {
        #region SQL参数
        private const string PARAM_PatientID = "@PatientID";
        private const string PARAM_CardNumber = "@CardNumber";
        private const string PARAM_Name = "@Name";
        private const string PARAM_Sex = "@Sex";
        private const string PARAM_BirthDate = "@BirthDate";
        private const string PARAM_Telephone = "@Telephone";
        private const string PARAM_Mobile = "@Mobile";
        private const string PARAM_Address = "@Address";
        #endregion

        public PatientMapper()
        {
        }

        /// <summary>
        /// 插入一条病人记录
        /// </summary>
        public bool Insert(Patients.t_PatientRow patientRow)
        {
            int affectedRows;
            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                // Passing false leaves PatientID out, so the insert receives only the seven data
                // fields.
                affectedRows = SqlHelper.ExecuteNonQuery(conn, "ut_PatientInsert", GetParameters(patientRow, false));
            }
            // A procedure that reports no row count makes ExecuteNonQuery return -1, and that also
            // counts as failure here.
            return (affectedRows > 0);
        }

        /// <summary>
        /// 修改病人记录
        /// </summary>
        public bool Update(Patients.t_PatientRow patientRow)
        {
            int affectedRows;
            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                affectedRows = SqlHelper.ExecuteNonQuery(conn, "ut_PatientUpdate", GetParameters(patientRow, true));
            }
            return (affectedRows > 0);
        }

        /// <summary>
        /// 根据卡号查找病人
        /// </summary>
        public PatientsEx FindPatientByCardNumber(string cardNumber)
        {
            PatientsEx patients = new PatientsEx();
            // When no patient matches, the t_Patient table is left empty; the method still returns
            // a dataset, not null.
            SqlParameter[] sqlParams ={ new SqlParameter(PARAM_CardNumber, cardNumber) };
            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                SqlHelper.FillDataset(conn, CommandType.StoredProcedure, "ut_FindPatientByCardNumber", patients, new string[] { "t_Patient" }, sqlParams);
            }
            return patients;
        }

        private SqlParameter[] GetParameters(Patients.t_PatientRow patientRow, bool withPatientID)
        {
            // Values come through the string indexer, so a column holding DBNull, such as an unset
            // BirthDate, reaches the procedure as SQL NULL.
            SqlParameter[] sqlParams ={ new SqlParameter(PARAM_CardNumber, patientRow["CardNumber"]),
                                        new SqlParameter(PARAM_Name, patientRow["Name"]),
                                        new SqlParameter(PARAM_Sex, patientRow["Sex"]),
                                        new SqlParameter(PARAM_BirthDate, patientRow["BirthDate"]),
                                        new SqlParameter(PARAM_Telephone, patientRow["Telephone"]),
                                        new SqlParameter(PARAM_Mobile, patientRow["Mobile"]),
                                        new SqlParameter(PARAM_Address, patientRow["Address"]) };
            if (!withPatientID)
                return sqlParams;
            // For an update the array grows by one: PatientID goes to index 0 and the seven shared
            // parameters are copied to indexes 1 to 7.
            SqlParameter[] updateParams = new SqlParameter[sqlParams.Length + 1];
            updateParams[0] = new SqlParameter(PARAM_PatientID, patientRow["PatientID"]);
            sqlParams.CopyTo(updateParams, 1);
            return updateParams;
        }
    }
}
