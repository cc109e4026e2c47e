/*
 * Records a bill against a set of prescriptions by passing the prescription master rows and the
 * bill row together to BillOfPrescriptionMapper. The mapper does the write and reports success as
 * a bool.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using t_PrescriptionMasterRow = HISClinic.DataModel.Prescriptions.t_PrescriptionMasterRow;
using t_BillOfPrescritpionRow = HISClinic.DataModel.BillOfPrescriptions.t_BillOfPrescritpionRow;
using HISClinic.DataServices;
using HISClinic.BLL;

namespace HISClinic.BLL
{
    public class BillOfPrescription
    {
        public BillOfPrescription()
        { }

        /// <summary>
        /// Add a new BillOfPrescription to BillOfPrescritpion and modify PrescriptionMaster
        /// </summary>
        /// <returns>bool</returns>
        public bool AddNewBillOfPrescription
            (t_PrescriptionMasterRow[] prescriptionMasterRows, t_BillOfPrescritpionRow billOfPrescritpionRow)
        {
            // A new mapper is created on every call, so this class keeps no state between bills,
            // and the result is exactly what Insert returns.
            return new BillOfPrescriptionMapper().Insert(prescriptionMasterRows, billOfPrescritpionRow);
        }
    }
}
