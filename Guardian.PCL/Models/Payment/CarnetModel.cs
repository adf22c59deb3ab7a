using System.Collections.Generic;

namespace Guardian.PCL.Models.Payment
{
    public class CarnetModel
    {
        public string Status { get; set; }
        public string Pdf { get; set; }
        public List<CarnetChargeModel> Charges { get; set; }
    }

    public class CarnetChargeModel
    {
        public string Status { get; set; }
        public string Parcel { get; set; }
        public string ExpireAt { get; set; }
        public int Value { get; set; }
        public string BarCode { get; set; }
    }
}
