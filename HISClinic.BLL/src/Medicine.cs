/*
 * Provides lookups for medicines and for common usages. Each one delegates to MedicineMapper or to
 * its nested CommonUsage mapper and returns null instead of an empty dataset. The two lists can be
 * fetched independently of each other.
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
	public class Medicine
	{

		public Medicine()
		{ }

        /// <summary>
        /// Get all medicines
        /// </summary>
        /// <returns></returns>
        public MedicinesEx GetMedicine()
        {
            MedicinesEx medicinesEx = new MedicineMapper().GetMedicine();
            return medicinesEx.t_Medicine.Rows.Count > 0 ? medicinesEx : null;
        }

        /// <summary>
        /// It pairs with MedicineMapper.CommonUsage, and being a nested class it needs no Medicine
        /// instance to be created.
        /// </summary>
        public class CommonUsage 
        {
            public CommonUsage()
            { }

            public CommonUsagesEx GetCommonUsage()
            {
                CommonUsagesEx commonUsagesEx = new MedicineMapper.CommonUsage().GetCommonUsage();
                // Null when t_CommonUsage has no rows.
                return commonUsagesEx.t_CommonUsage.Rows.Count > 0 ? commonUsagesEx : null;
            }
        }
	}
}
