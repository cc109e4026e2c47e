/*
 * Empty subclass of CommonUsages; MedicineMapper.CommonUsage fills its instances with query
 * results.
 */
namespace HISClinic.DataModel {
    public class CommonUsagesEx : CommonUsages {
        public CommonUsagesEx() {
        }
    }
}
