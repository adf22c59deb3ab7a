namespace Guardian.PCL.Models.Partner
{
    // A Viva subscriber (Wilaen in Brazil, Fenneria in Bolivia), found by the phone number
    public class PartnerSubscriberModel
    {
        public string Msisdn { get; set; }
    }
}
