/*
 * Loads prescribing reference data. GetMedicine reads all medicines through ut_GetMedicine, and
 * the nested CommonUsage class reads common usages through ut_GetCommonUsage. Each call opens its
 * own connection and returns a newly filled dataset.
 */
using System.Data.SqlClient;
using HISClinic.DataModel;
using Microsoft.ApplicationBlocks.Data;
using HISClinic.DataServices.Database;

namespace HISClinic.DataServices
{
    public class MedicineMapper
    {
        public MedicineMapper()
        {
        }

        /// <summary>
        /// 获取所有药品
        /// </summary>
        /// <returns></returns>
        public MedicinesEx GetMedicine()
        {
            MedicinesEx medicines = new MedicinesEx();
            // GetNewConnection behaves the same as the GetConnection call the other mappers use.
            using (SqlConnection conn = HISDBConfig.GetNewConnection())
            {
                SqlHelper.FillDataset(conn, "ut_GetMedicine", medicines, new string[] { "t_Medicine" });
            }
            return medicines;
        }

        #region 常用用法

        /// <summary>
        /// Nested but independent: it shares no state with MedicineMapper and is created on its
        /// own.
        /// </summary>
        public class CommonUsage
        {
            public CommonUsage()
            {
            }

            /// <summary>
            /// 获取药品的常用用法
            /// </summary>
            /// <returns></returns>
            public CommonUsagesEx GetCommonUsage()
            {
                CommonUsagesEx commonUsages = new CommonUsagesEx();
                using (SqlConnection conn = HISDBConfig.GetNewConnection())
                {
                    SqlHelper.FillDataset(conn, "ut_GetCommonUsage", commonUsages, new string[] { "t_CommonUsage" });
                }
                return commonUsages;
            }
        }

        #endregion
    }
}
