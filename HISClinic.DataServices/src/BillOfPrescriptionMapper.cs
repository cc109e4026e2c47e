/*
 * Records a payment as one SQL transaction on one connection. Insert starts the transaction, and
 * InsertBillOfPrescription adds the bill through ut_BillOfPrescriptionInsert and returns the new
 * bill ID. Insert then passes that ID and the same transaction to
 * PrescriptionMapper.BillPrescriptions, so the bill and the prescription billing commit together
 * or roll back together.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using HISClinic.DataModel;
using HISClinic.DataServices.Database;

namespace HISClinic.DataServices
{
    public class BillOfPrescriptionMapper
    {
        #region SQL参数
        private const string PARAM_BillOfRxID = "@BillOfRxID";
        private const string PARAM_PatientID = "@PatientID";
        private const string PARAM_CashierID = "@CashierID";
        private const string PARAM_SumTotal = "@SumTotal";
        #endregion

        /// <summary>
        /// 插入收费单并对其中的处方收费；
        /// 只有全部处方都收费成功才提交，否则回滚并返回false
        /// </summary>
        public bool Insert(Prescriptions.t_PrescriptionMasterRow[] prescriptionMasterRows, BillOfPrescriptions.t_BillOfPrescritpionRow billOfPrescritpionRow)
        {
            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                // GetConnection always returns a new, unopened connection, so it is opened here;
                // BeginTransaction needs an open connection.
                if (conn.State == ConnectionState.Closed) conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    // The bill row goes in first because the prescriptions are billed against the
                    // ID it generates.
                    long billOfRxID = InsertBillOfPrescription(billOfPrescritpionRow, tran);
                    if (new PrescriptionMapper().BillPrescriptions(prescriptionMasterRows, billOfRxID, tran))
                    {
                        tran.Commit();
                        return true;
                    }
                    // A false result also rolls back the bill row inserted above, so no bill is
                    // left without its prescriptions.
                    tran.Rollback();
                    return false;
                }
                catch (Exception)
                {
                    // An exception from either step also undoes both writes before it is rethrown
                    // to the caller.
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 插入收费单
        /// </summary>
        /// <returns>收费单ID号</returns>
        private long InsertBillOfPrescription(BillOfPrescriptions.t_BillOfPrescritpionRow billOfPrescritpionRow, SqlTransaction tran)
        {
            // The procedure returns the new bill ID through this BigInt output parameter, which
            // holds a value only after ExecuteNonQuery.
            SqlParameter outBillIDSqlParameter = new SqlParameter(PARAM_BillOfRxID, SqlDbType.BigInt);
            outBillIDSqlParameter.Direction = ParameterDirection.Output;
            SqlCommand cmd = new SqlCommand("ut_BillOfPrescriptionInsert", tran.Connection, tran);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(outBillIDSqlParameter);
            // Columns are read by name, so a DBNull in the row is sent as SQL NULL.
            cmd.Parameters.Add(new SqlParameter(PARAM_PatientID, billOfPrescritpionRow["PatientID"]));
            cmd.Parameters.Add(new SqlParameter(PARAM_CashierID, billOfPrescritpionRow["CashierID"]));
            cmd.Parameters.Add(new SqlParameter(PARAM_SumTotal, billOfPrescritpionRow["SumTotal"]));
            cmd.ExecuteNonQuery();
            return Convert.ToInt64(outBillIDSqlParameter.Value);
        }
    }
}
