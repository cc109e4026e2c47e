namespace HISClinic.DataModel {
    /// <summary>
    /// A prescription is Submitted by the doctor and Billed once the cashier has charged it.
    /// </summary>
    public enum PrescriptionStatus {
        Submitted,
        Billed
    }
}
