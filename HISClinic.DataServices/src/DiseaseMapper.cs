/*
 * Loads every disease through the ut_GetDisease stored procedure and returns the results as a new
 * DiseasesEx dataset.
 */
using System.Data.SqlClient;
using HISClinic.DataModel;
using Microsoft.ApplicationBlocks.Data;
using HISClinic.DataServices.Database;

namespace HISClinic.DataServices
{
    public class DiseaseMapper
    {
        public DiseaseMapper()
        {
        }

        /// <summary>
        /// 获取所有疾病
        /// </summary>
        /// <returns></returns>
        public DiseasesEx GetDisease()
        {
            DiseasesEx diseases = new DiseasesEx();
            using (SqlConnection conn = HISDBConfig.GetConnection())
            {
                // The first result set fills t_Disease, and the using block disposes the
                // connection once filling ends.
                SqlHelper.FillDataset(conn, "ut_GetDisease", diseases, new string[] { "t_Disease" });
            }
            return diseases;
        }
    }
}
