/*
 * Reads every registration type through RegistrationTypeMapper and hands back null when the
 * t_RegistrationType table is empty, so callers test only for null.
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
	public class RegistrationType
	{

		public RegistrationType()
		{ }

        /// <summary>
        /// Get all registration types
        /// </summary>
        /// <returns>RegistrationTypesEx</returns>
        public RegistrationTypesEx GetRegistrationType()
        {
            RegistrationTypesEx registrationTypesEx = new RegistrationTypeMapper().GetRegistrationType();
            // A non-empty result is returned exactly as the mapper built it.
            return registrationTypesEx.t_RegistrationType.Rows.Count > 0 ? registrationTypesEx : null;
        }
	}
}
