/*
 * Plan catalog entry whose computed members derive discount, display prices and integer amounts
 * from Price and FromPrice. Display strings are formatted with the pt-BR currency culture. Show,
 * Checked, Sequence and LastSequence are JsonIgnore state set by the caller.
 */
using System;
using System.Globalization;
using Guardian.PCL.Enums;
using Newtonsoft.Json;

namespace Guardian.PCL.Models
{
    public class PlanModel
    {
        public string _id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Html { get; set; }

        public int DeviceLimit { get; set; }
        public double FromPrice { get; set; }
        public double Price { get; set; }
        public DateTime InsertDate { get; set; }

        #region Propriedades de controle
        [JsonIgnore]
        public bool Show { get; set; }
        [JsonIgnore]
        public bool Checked { get; set; }

        /// <summary>
        /// The browser-unlimited plan type is always the one flagged as most chosen.
        /// </summary>
        [JsonIgnore]
        public bool MostChoosed => this.Type == PlanType.PremiumUnlimitedBrowser;

        [JsonIgnore]
        public int Sequence { get; set; }
        [JsonIgnore]
        public bool LastSequence { get; set; }

        /// <summary>
        /// Example: Price 20 and FromPrice 15 give (5 × 100) / 20 = 25; a zero Price returns 0 to
        /// avoid dividing by it, and FromPrice above Price gives a negative value.
        /// </summary>
        [JsonIgnore]
        public int DiscountPercent => this.Price == 0 ? 0 : Convert.ToInt32(((this.Price - this.FromPrice) * 100) / this.Price);

        [JsonIgnore]
        public string MonthlyPriceInCurrency => this.Price
            .ToString("C2", CultureInfo.CreateSpecificCulture("pt-BR"));

        /// <summary>
        /// N2 uses the current culture, then both separators are stripped, so 1234.5 becomes
        /// "1,234.50" or "1.234,50" and then 123450, in hundredths.
        /// </summary>
        [JsonIgnore]
        public int MonthlyAmount => Convert.ToInt32(this.Price.ToString("N2")
            .Replace(",", "").Replace(".", ""));

        [JsonIgnore]
        public string AnnualPriceInCurrency => this.FromPrice
            .ToString("C2", CultureInfo.CreateSpecificCulture("pt-BR"));

        [JsonIgnore]
        public string TotalAnnualPriceInCurrency => (this.FromPrice * 12)
            .ToString("C2", CultureInfo.CreateSpecificCulture("pt-BR"));

        /// <summary>
        /// FromPrice is treated as a monthly value times 12, e.g. 9.90 gives 118.80 and then 11880.
        /// </summary>
        [JsonIgnore]
        public int TotalAnnualAmount => Convert.ToInt32((this.FromPrice * 12).ToString("N2")
            .Replace(",", "").Replace(".", ""));
        #endregion

        /// <summary>
        /// Divides twelve times FromPrice by the installment count, e.g. FromPrice 10 and 3
        /// installments give "3x R$ 40,00".
        /// </summary>
        public string GetAnnualFormattedPriceFromParcel(int qtdParcel) {
            return qtdParcel + "x " + ((this.FromPrice * 12) / qtdParcel)
                .ToString("C2", CultureInfo.CreateSpecificCulture("pt-BR"));
        }
    }
}
