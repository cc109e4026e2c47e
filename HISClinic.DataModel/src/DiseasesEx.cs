/*
 * Empty subclass of Diseases; DiseaseMapper fills its instances with query results.
 */
namespace HISClinic.DataModel {
    public class DiseasesEx : Diseases {
        public DiseasesEx() {
        }
    }
}
