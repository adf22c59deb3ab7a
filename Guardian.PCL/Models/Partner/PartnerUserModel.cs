namespace Guardian.PCL.Models.Partner
{
    // A telco partner's customer, as the partner validation answers it (NovaConta, PartnerPayment)
    public class PartnerUserModel
    {
        public string PartnerUserId { get; set; }
        public string PartnerName { get; set; }
        public string InternalUserId { get; set; }
        public string Document { get; set; }
    }
}
