/*
 * Fetches every disease through DiseaseMapper and gives callers null instead of a dataset whose
 * t_Disease table is empty.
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
	public class Disease
	{

		public Disease()
		{ }

        /// <summary>
        /// Get all diseases
        /// </summary>
        /// <returns>DiseasesEx</returns>
        public DiseasesEx GetDisease()
        {
            DiseasesEx diseasesEx = new DiseaseMapper().GetDisease();
            // Null when t_Disease holds no rows; otherwise the mapper's dataset unchanged.
            return diseasesEx.t_Disease.Rows.Count > 0 ? diseasesEx : null;
        }
	}
}
