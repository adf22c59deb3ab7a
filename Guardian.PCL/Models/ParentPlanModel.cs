/*
 * A parent's subscription plan: its type and name, store purchase identifiers, payment type,
 * interval and origin, status, partner details, a device limit and a cancel flag. Expiration and
 * purchase dates are nullable, but InsertDate always has a value.
 */
using System;

namespace Guardian.PCL.Models
{
    public class ParentPlanModel
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public string PaymentType { get; set; }
        public string PaymentInterval { get; set; }
        public string PaymentOrigin { get; set; }
        public string CarnetId { get; set; }
        public string Status { get; set; }
        public string PartnerName { get; set; }
        public string PartnerInternalUserId { get; set; }
        /// <summary>
        /// Stored as an int, with no range check here.
        /// </summary>
        public int DeviceLimit { get; set; }
        public bool CanCancel { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public DateTime? PurchaseDate { get; set; }
        public DateTime InsertDate { get; set; }
    }
}
