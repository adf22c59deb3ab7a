/*
 * Describes a store product with its display name, description and localized price, plus two
 * display-only members that compare ProductID against fixed product IDs. PaymentCancelLogModel is
 * a separate flat record of the reasons and free-text answers given when a plan is cancelled.
 */
using System;
using Newtonsoft.Json;

namespace Guardian.PCL.Models
{
    public class InAppProducts
    {
        #region Propriedades somente leitura
        public string ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }

        /// <summary>
        /// JsonIgnore keeps this computed text out of serialized JSON; the comparison is exact, so
        /// the two browser product IDs below fall to the two-device text.
        /// </summary>
        [JsonIgnore, Obsolete("Use TranslateModelsText.TextDeviceAmount instead")]
        public string TextDeviceAmount
        {
            get
            {
                if (this.ProductID == "alvaro.prd.premiumunlimited")
                    return @"Adicione quantos aparelhos quiser ";

                return "Adicione até 2 aparelhos ";
            }
        }

        [JsonIgnore]
        public bool IsBrowserPlan
        {
            get
            {
                // Only these two exact IDs count; any other ID, including the plain unlimited one,
                // returns false.
                return this.ProductID == "alvaro.prd.premiumunlimited.browser" ||
                       this.ProductID == "alvaro.prd.premiumunlimited.browser.anual";
            }
        }
        #endregion
    }

    public class PaymentCancelLogModel
    {
        public PaymentCancelLogModel()
        {
        }

        public string ParentId { get; set; }
        public string Reason { get; set; }
        public string OliviaReason { get; set; }
        public string PossibilityToShare { get; set; }
        public string SugestionText { get; set; }
        public string OtherText { get; set; }

    }
}
