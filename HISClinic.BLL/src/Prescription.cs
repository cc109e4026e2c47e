/*
 * Handles pricing and saving for prescriptions held in a PrescriptionsEx dataset. Each detail
 * row's SubTotal is Quantity times UnitPrice. Each master row's SumTotal is the sum of the
 * SubTotals of the detail rows that share its RxID. CalculateSumTotal(PrescriptionsEx) runs both
 * steps in that order, so totals never use stale subtotals. Saving reaches PrescriptionMapper only
 * when the dataset has pending changes, and the unpaid search returns null when no master rows
 * match.
 */
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using t_PrescriptionDetailDataTable = HISClinic.DataModel.Prescriptions.t_PrescriptionDetailDataTable;
using t_PrescriptionDetailRow = HISClinic.DataModel.Prescriptions.t_PrescriptionDetailRow;
using t_PrescriptionMasterRow = HISClinic.DataModel.Prescriptions.t_PrescriptionMasterRow;
using HISClinic.DataServices;
using HISClinic.DataModel;

namespace HISClinic.BLL
{
	public class Prescription
	{

		public Prescription()
		{ }

        /// <summary>
        /// calculate transactionfee of every medicine
        /// </summary>
        /// <param name="PrescriptionDetail"></param>
        public static void CalculateSubTotal(t_PrescriptionDetailDataTable prescriptionDetail)
        {
            // Every detail row in the table is recomputed, whichever prescription it belongs to.
            foreach (t_PrescriptionDetailRow row in prescriptionDetail)
            {
                // BeginEdit defers change events and constraint checks until EndEdit commits the
                // new SubTotal.
                row.BeginEdit();
                row["SubTotal"] =  CalculateSubTotal(row);
                row.EndEdit();
            }            
        }

        /// <summary>
        /// Calculate transactionfee
        /// </summary>
        /// <param name="prescriptionDetailRow"></param>
        /// <returns></returns>
        public static decimal CalculateSubTotal(t_PrescriptionDetailRow prescriptionDetailRow)
        {
            // Example: Quantity 3 and UnitPrice 2.50 give a SubTotal of 7.50.
            return prescriptionDetailRow.Quantity *prescriptionDetailRow.UnitPrice;
        }

        /// <summary>
        /// calculate transactionfee of all medicines in the prescriptionMaster
        /// </summary>
        /// <param name="PrescriptionsEx"></param>
        public static void CalculateSumTotal(PrescriptionsEx prescriptionsEx)
        {
            decimal sum = 0;
            // Subtotals are refreshed first because the loop below reads SubTotal from the detail
            // rows.
            CalculateSubTotal(prescriptionsEx.t_PrescriptionDetail);
            foreach (t_PrescriptionMasterRow row in prescriptionsEx.t_PrescriptionMaster)
            {
                // The filter picks the detail rows whose RxID equals this master's. If there are
                // none, the loop adds nothing and SumTotal becomes 0.
                t_PrescriptionDetailRow[] detailRows = (t_PrescriptionDetailRow[])prescriptionsEx.t_PrescriptionDetail.Select("RxID=" + row.RxID);
                if (detailRows != null)
                {
                    for (int i = 0; i < detailRows.Length; i++)
                        sum += detailRows[i].SubTotal;
                }
                row.SumTotal = sum;
                // The reset lets the next master start from zero. For example, masters with
                // details 7.50 + 2.00 and 5.00 get 9.50 and 5.00, not 9.50 and 14.50.
                sum = 0;
            }
        }

        /// <summary>
        /// Calculate transactionfee of all medicines in the prescriptionMaster
        /// </summary>
        /// <param name="prescriptionDetail"></param>
        /// <returns></returns>
        public static decimal CalculateSumTotal(t_PrescriptionDetailDataTable prescriptionDetail)
        {
            // Adds up SubTotal as already stored without recomputing it, so CalculateSubTotal must
            // run first if quantities or prices changed.
            decimal sum = 0;
            foreach (t_PrescriptionDetailRow row in prescriptionDetail)
                sum += row.SubTotal;			
            return sum;	
        }

        /// <summary>
        /// Add a new prescription to Prescription
        /// </summary>
        /// <param name="prescriptionsEx"></param>
        /// <returns></returns>
        public bool SavePrescriptions(PrescriptionsEx prescriptionsEx, long RegistrationID)
        {
            //Prescriptions changed
            if (prescriptionsEx.GetChanges() != null)
                return new PrescriptionMapper().SavePrescription(prescriptionsEx,RegistrationID);
            else
                return false;
        }

        /// <summary>
        /// find unpaid prescriptions according to patientID
        /// </summary>
        /// <param name="PatientID"></param>
        /// <returns></returns>
        public PrescriptionsEx FindUnpaidPrescriptions(int PatientID)
        {
            PrescriptionsEx prescriptionsEx = new PrescriptionMapper().FindUnpaidPrescriptions(PatientID);
            // Null when no master row came back, whatever the detail table holds.
            return prescriptionsEx.t_PrescriptionMaster.Count > 0 ? prescriptionsEx : null;            
        }
	}
}
