/*
 * Persists outpatient prescriptions and reads them back. SavePrescription takes the newly added
 * rows of a PrescriptionsEx dataset and inserts each master row through a stored procedure to get
 * its database ID. It then points the matching detail rows at that ID and writes the details with
 * a SqlDataAdapter, all inside one transaction that can also mark a registration as used.
 * FindUnpaidPrescriptions fills both tables for one patient, and BillPrescriptions, run inside a
 * caller's transaction, moves submitted prescriptions to billed under one bill ID. Master rows
 * must be inserted before their details so the details carry real database IDs.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using HISClinic.DataModel;
using Microsoft.ApplicationBlocks.Data;
using HISClinic.DataServices.Database;


namespace HISClinic.DataServices
{
    public class PrescriptionMapper
    {
        #region SQL参数

        /// <summary>
        /// Names of stored procedure parameters; each must match the procedure's declared parameter
        /// name, since stored procedure parameters are bound by name.
        /// </summary>
        private const string PARAM_RxID = "@RxID";
        private const string PARAM_PatientID = "@PatientID";
        private const string PARAM_PatientName = "@PatientName";
        private const string PARAM_FirstVisit = "@FirstVisit";
        private const string PARAM_DepartmentID = "@DepartmentID";
        private const string PARAM_DepartmentName = "@DepartmentName";
        private const string PARAM_PrescriberID = "@PrescriberID";
        private const string PARAM_PrescriberName = "@PrescriberName";
        private const string PARAM_Diagnosis1ID = "@Diagnosis1ID";
        private const string PARAM_Diagnosis1Name = "@Diagnosis1Name";
        private const string PARAM_Diagnosis2ID = "@Diagnosis2ID";
        private const string PARAM_Diagnosis2Name = "@Diagnosis2Name";
        private const string PARAM_Status = "@Status";

        private const string PARAM_LineNumber = "@LineNumber";
        private const string PARAM_OriginalLineNumber = "@OriginalLineNumber";
        private const string PARAM_NewLineNumber = "@NewLineNumber";
        private const string PARAM_MedicineID = "@MedicineID";
        private const string PARAM_MedicineName = "@MedicineName";
        private const string PARAM_MedicineSpec = "@MedicineSpec";
        private const string PARAM_DailyTimes = "@DailyTimes";
        private const string PARAM_DosageEverytime = "@DosageEverytime";
        private const string PARAM_UnitName = "@UnitName";
        private const string PARAM_CommomUsage = "@CommomUsage";
        private const string PARAM_Quantity = "@Quantity";
        private const string PARAM_UnitPrice = "@UnitPrice";
        #endregion

        /// <summary>
        /// 保存处方
        /// 将处方相关的记录保存到数据库
        /// </summary>
        /// <param name="prescriptionsEx"></param>
        /// <param name="RegistrationID">挂号ID，没有更新的挂号时设置为0</param>
        /// <returns></returns>
        public bool SavePrescription(PrescriptionsEx prescriptionsEx, long RegistrationID)
        {
            // GetChanges returns a new dataset holding only rows in the Added state across both
            // tables, or null when there are none, so modified or deleted rows in the argument are
            // not written by this method.
            PrescriptionsEx preMasterInsert = (PrescriptionsEx)prescriptionsEx.GetChanges(DataRowState.Added);


            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                // The connection from HISDBConfig is opened only if it is closed, so the
                // transaction can start on it.
                if (conn.State == ConnectionState.Closed) conn.Open();
                SqlTransaction tran = conn.BeginTransaction();

                try
                {
                    #region 处方插入

                    // When there are no added rows nothing is inserted and RegistrationID is
                    // ignored, yet the empty transaction still commits and the method returns
                    // true.
                    if (preMasterInsert != null)
                    {
                        InsertPrescriptions(preMasterInsert, tran);
                        // The registration update runs in the same transaction. If it reports no
                        // affected rows, the exception sends control to the catch block, so the
                        // prescriptions just inserted are rolled back too. A RegistrationID of 0
                        // or less skips this step.
                        if (RegistrationID > 0 && !new RegistrationMapper().UseRegistration(RegistrationID, tran))
                            throw new ApplicationException("设置挂号信息失败。");
                    }


                    #endregion

                    tran.Commit();
                    // The method returns true only here; every failure ends in an exception, never
                    // in false.
                    return true;
                }
                catch (Exception ex)
                {
                    // Undoes all master and detail inserts and the registration update before
                    // rethrowing to the caller.
                    tran.Rollback();
                    throw ex;

                }
            }
        }

        /// <summary>
        /// Inserts the master rows one at a time, because each needs the ID the procedure generates
        /// before its details can be linked. It then writes all detail rows in one adapter pass.
        /// </summary>
        private void InsertPrescriptions(PrescriptionsEx prescriptionsEx, SqlTransaction tran)
        {
            long RX_ID = 0;
            Prescriptions.t_PrescriptionMasterRow preMasterInsertRow = null;
            for (int i = 0; i < prescriptionsEx.t_PrescriptionMaster.Count; i++)
            {
                preMasterInsertRow = (Prescriptions.t_PrescriptionMasterRow)prescriptionsEx.t_PrescriptionMaster.Rows[i];
                RX_ID = InsertPrescriptionMaster(preMasterInsertRow, tran);
                // Finds the details linked in memory by the master's current RxID and rewrites
                // their RxID to the database ID. Example: a master row holding RxID 3 that the
                // procedure stores as 1005 sends every detail row with RxID 3 to the adapter with
                // RxID 1005. The master row's own RxID is left unchanged.
                DataRow[] detailRows = prescriptionsEx.t_PrescriptionDetail.Select("RxID=" + preMasterInsertRow["RxID"].ToString());
                if (detailRows != null)
                {
                    for (int j = 0; j < detailRows.Length; j++)
                        detailRows[j]["RxID"] = RX_ID;
                }
            }
            // Runs after the loop so every detail row already carries its master's database ID;
            // the rows here are all in the Added state, so the adapter uses the insert command for
            // each.
            UpdatePrescriptionDetail(prescriptionsEx.t_PrescriptionDetail, tran);
        }

        #region 处方主表记录的插入、更新和删除

        /// <summary>
        /// 插入处方主表记录
        /// </summary>
        /// <param name="prescriptionMasterRow"></param>
        /// <param name="tran"></param>
        /// <returns>处方ID号</returns>
        private long InsertPrescriptionMaster(Prescriptions.t_PrescriptionMasterRow prescriptionMasterRow, SqlTransaction tran)
        {
            // Output parameter through which ut_PrescriptionMasterInsert returns the new RxID.
            // SourceColumn has no effect here because the command is executed directly, not
            // through an adapter.
            SqlParameter outMasterIDSqlParameter = new SqlParameter();
            outMasterIDSqlParameter.ParameterName = PARAM_RxID;
            outMasterIDSqlParameter.SourceColumn = "RxID";
            outMasterIDSqlParameter.Direction = ParameterDirection.Output;
            outMasterIDSqlParameter.SqlDbType = SqlDbType.BigInt;
            outMasterIDSqlParameter.DbType = DbType.Int64;
            outMasterIDSqlParameter.Size = 0;
            // Input values are read from the row by column name. The output parameter is listed
            // first, but with CommandType.StoredProcedure the parameters are bound by name, so
            // their order in the array does not matter.
            SqlParameter[] prescriptionMasterSqlParameters = new SqlParameter[]{outMasterIDSqlParameter,
                                                                               new SqlParameter(PARAM_PatientID,prescriptionMasterRow["PatientID"]),
																			   new SqlParameter(PARAM_PatientName,prescriptionMasterRow["PatientName"]),
                                                                               new SqlParameter(PARAM_FirstVisit,prescriptionMasterRow["FirstVisit"]),
                                                                               new SqlParameter(PARAM_DepartmentID,prescriptionMasterRow["DepartmentID"]),
                                                                               new SqlParameter(PARAM_DepartmentName,prescriptionMasterRow["DepartmentName"]),
                                                                               new SqlParameter(PARAM_PrescriberID,prescriptionMasterRow["PrescriberID"]),
                                                                               new SqlParameter(PARAM_PrescriberName,prescriptionMasterRow["PrescriberName"]),
                                                                               new SqlParameter(PARAM_Diagnosis1ID,prescriptionMasterRow["Diagnosis1ID"]),
                                                                               new SqlParameter(PARAM_Diagnosis1Name,prescriptionMasterRow["Diagnosis1Name"]),
                                                                               new SqlParameter(PARAM_Diagnosis2ID,prescriptionMasterRow["Diagnosis2ID"]),
                                                                               new SqlParameter(PARAM_Diagnosis2Name,prescriptionMasterRow["Diagnosis2Name"]),
                                                                               new SqlParameter(PARAM_Status,prescriptionMasterRow["Status"])
            };
            SqlCommand objCmd = new SqlCommand();
            objCmd.CommandText = "ut_PrescriptionMasterInsert";
            objCmd.Connection = tran.Connection;
            // Setting Transaction as well as Connection is required: SqlClient refuses to execute
            // a command on a connection with a pending transaction unless the command is enlisted
            // in it.
            objCmd.Transaction = tran;
            objCmd.CommandType = CommandType.StoredProcedure;
            foreach (SqlParameter param in prescriptionMasterSqlParameters)
                objCmd.Parameters.Add(param);
            objCmd.ExecuteNonQuery();


            // Returns 0 when the output parameter holds no value object.
            if (outMasterIDSqlParameter.Value != null)
                return Convert.ToInt64(outMasterIDSqlParameter.Value);
            else
                return 0;
        }

        #endregion

        #region 处方明细记录插入、更新和删除
        /// <summary>
        /// The SqlDataAdapter routes each detail row by its RowState, all inside the caller's
        /// transaction. Added rows go to the insert procedure, Modified rows to the update
        /// procedure and Deleted rows to the delete procedure; rows in any other state are skipped.
        /// </summary>
        private void UpdatePrescriptionDetail(Prescriptions.t_PrescriptionDetailDataTable prescriptionDetail, SqlTransaction tran)
        {
            SqlDataAdapter da = new SqlDataAdapter();
            da.InsertCommand = GetPrescriptionDetailInsertCommand(tran);
            da.UpdateCommand = GetPrescriptionDetailUpdateCommand(tran);
            da.DeleteCommand = GetPrescriptionDetailDeleteCommand(tran);
            da.Update(prescriptionDetail);
        }

        private SqlCommand GetPrescriptionMasterUpdateCommand(SqlTransaction tran)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "ut_PrescriptionMasterUpdate";
            cmd.Parameters.Add(new SqlParameter(PARAM_RxID, "RxID"));
            cmd.Parameters.Add(new SqlParameter(PARAM_PatientID, "PatientID"));
            cmd.Parameters.Add(new SqlParameter(PARAM_PatientName, "PatientName"));
            cmd.Parameters.Add(new SqlParameter(PARAM_FirstVisit, "FirstVisit"));
            cmd.Parameters.Add(new SqlParameter(PARAM_DepartmentID, "DepartmentID"));
            cmd.Parameters.Add(new SqlParameter(PARAM_DepartmentName, "DepartmentName"));
            cmd.Parameters.Add(new SqlParameter(PARAM_PrescriberID, "PrescriberID"));
            cmd.Parameters.Add(new SqlParameter(PARAM_PrescriberName, "PrescriberName"));
            cmd.Parameters.Add(new SqlParameter(PARAM_Diagnosis1ID, "Diagnosis1ID"));
            cmd.Parameters.Add(new SqlParameter(PARAM_Diagnosis1Name, "Diagnosis1Name"));
            cmd.Parameters.Add(new SqlParameter(PARAM_Diagnosis2ID, "Diagnosis2ID"));
            cmd.Parameters.Add(new SqlParameter(PARAM_Diagnosis2Name, "Diagnosis2Name"));
            return cmd;
        }

        private SqlCommand GetPrescriptionMasterDeleteCommand(SqlTransaction tran)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "ut_PrescriptionMasterDelete";
            cmd.Parameters.Add(new SqlParameter(PARAM_RxID, "RxID"));
            return cmd;
        }

        /// <summary>
        /// Each parameter reads the named column of the row being inserted, typed as the
        /// procedure's parameters are. RxID must already hold the master's database ID by the time
        /// the adapter runs.
        /// </summary>
        private SqlCommand GetPrescriptionDetailInsertCommand(SqlTransaction tran)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "ut_PrescriptionDetailInsert";
            cmd.Parameters.Add(new SqlParameter(PARAM_RxID, SqlDbType.BigInt, 0, "RxID"));
            cmd.Parameters.Add(new SqlParameter(PARAM_LineNumber, SqlDbType.SmallInt, 0, "LineNumber"));
            cmd.Parameters.Add(new SqlParameter(PARAM_MedicineID, SqlDbType.Int, 0, "MedicineID"));
            cmd.Parameters.Add(new SqlParameter(PARAM_MedicineName, SqlDbType.VarChar, 50, "MedicineName"));
            cmd.Parameters.Add(new SqlParameter(PARAM_MedicineSpec, SqlDbType.VarChar, 50, "MedicineSpec"));
            cmd.Parameters.Add(new SqlParameter(PARAM_DailyTimes, SqlDbType.TinyInt, 0, "DailyTimes"));
            cmd.Parameters.Add(new SqlParameter(PARAM_DosageEverytime, SqlDbType.Int, 0, "DosageEverytime"));
            cmd.Parameters.Add(new SqlParameter(PARAM_CommomUsage, SqlDbType.VarChar, 50, "CommomUsage"));
            cmd.Parameters.Add(new SqlParameter(PARAM_UnitName, SqlDbType.VarChar, 10, "UnitName"));
            cmd.Parameters.Add(new SqlParameter(PARAM_UnitPrice, SqlDbType.Money, 0, "UnitPrice"));
            cmd.Parameters.Add(new SqlParameter(PARAM_Quantity, SqlDbType.Int, 0, "Quantity"));

            return cmd;
        }
        private SqlCommand GetPrescriptionDetailUpdateCommand(SqlTransaction tran)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "ut_PrescriptionDetailUpdate";

            // The update sends LineNumber twice, @NewLineNumber from the Current version and
            // @OriginalLineNumber from the Original version, so the procedure receives the line
            // number both as loaded and as edited. Example: a line moved from 3 to 2 sends
            // @OriginalLineNumber 3 and @NewLineNumber 2.
            SqlParameter param1 = new SqlParameter();
            param1.ParameterName = PARAM_NewLineNumber;
            param1.SourceColumn = "LineNumber";
            param1.SourceVersion = DataRowVersion.Current;
            param1.Direction = ParameterDirection.Input;
            param1.SqlDbType = System.Data.SqlDbType.SmallInt;
            param1.DbType = System.Data.DbType.Int16;

            SqlParameter param2 = new SqlParameter();
            param2.ParameterName = PARAM_OriginalLineNumber;
            param2.SourceColumn = "LineNumber";
            param2.SourceVersion = DataRowVersion.Original;
            param2.Direction = ParameterDirection.Input;
            param2.SqlDbType = System.Data.SqlDbType.SmallInt;
            param2.DbType = System.Data.DbType.Int16;
            cmd.Parameters.Add(new SqlParameter(PARAM_RxID, SqlDbType.BigInt, 0, "RxID"));
            cmd.Parameters.Add(param1);
            cmd.Parameters.Add(param2);
            cmd.Parameters.Add(new SqlParameter(PARAM_MedicineID, SqlDbType.Int, 0, "MedicineID"));
            cmd.Parameters.Add(new SqlParameter(PARAM_MedicineName, SqlDbType.VarChar, 50, "MedicineName"));
            cmd.Parameters.Add(new SqlParameter(PARAM_MedicineSpec, SqlDbType.VarChar, 50, "MedicineSpec"));
            cmd.Parameters.Add(new SqlParameter(PARAM_DailyTimes, SqlDbType.TinyInt, 0, "DailyTimes"));
            cmd.Parameters.Add(new SqlParameter(PARAM_DosageEverytime, SqlDbType.Int, 0, "DosageEverytime"));
            cmd.Parameters.Add(new SqlParameter(PARAM_CommomUsage, SqlDbType.VarChar, 50, "CommomUsage"));
            cmd.Parameters.Add(new SqlParameter(PARAM_UnitName, SqlDbType.VarChar, 10, "UnitName"));
            cmd.Parameters.Add(new SqlParameter(PARAM_UnitPrice, SqlDbType.Money, 0, "UnitPrice"));
            cmd.Parameters.Add(new SqlParameter(PARAM_Quantity, SqlDbType.Int, 0, "Quantity"));

            return cmd;
        }

        private SqlCommand GetPrescriptionDetailDeleteCommand(SqlTransaction tran)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "ut_PrescriptionDetailDelete";
            // A deleted row has no Current version, so the line number comes from the Original
            // version, passed under the @NewLineNumber name.
            SqlParameter param1 = new SqlParameter();
            param1.ParameterName = PARAM_NewLineNumber;
            param1.SourceColumn = "LineNumber";
            param1.SourceVersion = DataRowVersion.Original;
            param1.Direction = ParameterDirection.Input;
            param1.SqlDbType = System.Data.SqlDbType.SmallInt;
            param1.DbType = System.Data.DbType.Int16;
            cmd.Parameters.Add(new SqlParameter(PARAM_RxID, SqlDbType.BigInt, 0, "RxID"));
            cmd.Parameters.Add(param1);
            return cmd;
        }
        #endregion

        /// <summary>
        /// 查找尚未收费的处方，根据病人ID
        /// </summary>
        /// <param name="PatientID"></param>
        /// <returns></returns>
        public PrescriptionsEx FindUnpaidPrescriptions(int PatientID)
        {
            SqlParameter[] sqlParams ={ new SqlParameter(PARAM_PatientID, PatientID) };

            PrescriptionsEx prescriptions = new PrescriptionsEx();
            using (SqlConnection conn = HISDBConfig.GetNewConnection())
            {
                // FillDataset maps the procedure's result sets in order to the listed tables: the
                // first fills t_PrescriptionMaster and the second t_PrescriptionDetail. Only
                // PatientID is sent to the procedure.
                SqlHelper.FillDataset(conn, "ut_FindPrescriptionByPatientID", prescriptions, new string[] { "t_PrescriptionMaster", "t_PrescriptionDetail" },sqlParams);
            }
            return prescriptions;
        }

        /// <summary>
        /// 对处方单进行报价
        /// 设置报价状态=已报价，同时设置其报价单号
        /// </summary>
        /// <param name="prescriptionMasterRows"></param>
        /// <param name="BillOfRxID"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        internal bool BillPrescriptions(Prescriptions.t_PrescriptionMasterRow[] prescriptionMasterRows,  long BillOfRxID, SqlTransaction tran)
        {
            //构造一个SQL语句，对该处方单进行报价
            string sqlStatement =" Update {0} SET BillOfRxID={1},Status={2} Where RxID IN({3}) AND Status={4}";
            // Builds one numbered parameter per row, so the IN list carries the IDs as parameters
            // rather than as text. Example: three rows give "@RxID0,@RxID1,@RxID2" once the
            // leading comma is cut.
            string RxIDs="";
            SqlCommand cmd = new SqlCommand();
            int rxIndex = 0;
            foreach(Prescriptions.t_PrescriptionMasterRow prescriptionMasterRow in prescriptionMasterRows)
            {
                RxIDs+=",@RxID"+rxIndex.ToString();
                cmd.Parameters.Add(new SqlParameter("@RxID"+rxIndex.ToString(), prescriptionMasterRow.RxID));
                rxIndex++;
            }
            // Drops the leading comma. At least one row is required: an empty array leaves RxIDs
            // empty, and Substring then throws ArgumentOutOfRangeException before any SQL runs.
            RxIDs=RxIDs.Substring(1,RxIDs.Length-1);
            // Only the table name, the parameter name and the integer values of the two
            // PrescriptionStatus members are formatted into the text. The WHERE clause limits the
            // update to rows still in the Submitted status.
            sqlStatement = string.Format(sqlStatement, "t_PrescriptionMaster", "@BillOfRxID",((int)PrescriptionStatus.Billed).ToString(),RxIDs,((int)PrescriptionStatus.Submitted).ToString());
            cmd.Parameters.Add(new SqlParameter("@BillOfRxID", BillOfRxID));
            int retVal = 0;
            cmd.CommandText = sqlStatement;
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            cmd.CommandType = CommandType.Text;
            retVal=cmd.ExecuteNonQuery();
            
            // True only if every row passed in was changed. Example: with three rows, if one is
            // not Submitted the update affects 2 and the result is false; a row passed twice is
            // updated once, so that also gives false. Nothing is rolled back here; the caller's
            // transaction decides.
            return (retVal==prescriptionMasterRows.Length);
        }
    }
}
