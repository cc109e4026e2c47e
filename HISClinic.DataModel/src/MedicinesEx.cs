/*
 * Empty subclass of Medicines; MedicineMapper.GetMedicine fills its instances with query results.
 */
namespace HISClinic.DataModel {
    public class MedicinesEx : Medicines {
        public MedicinesEx() {
        }
    }
}
