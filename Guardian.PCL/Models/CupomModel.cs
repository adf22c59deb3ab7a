/*
 * A discount coupon with a numeric Value and the plan type and interval it applies to. Its display
 * strings are always formatted with the pt-BR culture, while AmountValue turns Value into a whole
 * number of hundredths.
 */
using Guardian.PCL.Enums;
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Guardian.PCL.Models
{
    public class CupomModel
    {
        public string _id { get; set; }
        public string Code { get; set; }
        public double Value { get; set; }
        public string CieloKeys { get; set; }
        public string PlanType { get; set; }
        public string PlanInterval { get; set; }
        public DateTime InsertDate { get; set; }

        [JsonIgnore]
        public string ValueInCurrency
        {
            get
            {
                // The pt-BR culture is fixed, so the currency symbol and separators do not depend
                // on the device locale.
                return this.Value.ToString("C2", CultureInfo.CreateSpecificCulture("pt-BR"));
            }
        }

        [JsonIgnore]
        public string MonthlyValueInCurrency
        {
            get
            {
                // For an annual plan the value is divided by 12. An annual coupon of 120 shows as
                // 10 per month, and any other interval shows Value unchanged.
                var value = this.PlanInterval == PaymentInterval.Annual ? this.Value / 12 : this.Value;

                return value.ToString("C2", CultureInfo.CreateSpecificCulture("pt-BR"));
            }
        }

        [JsonIgnore]
        public int AmountValue
        {
            get
            {
                // Value is given two decimals in the current culture, and then both separators are
                // stripped. For example 12.5 becomes "12.50" and then 1250, and 1234.5 becomes
                // "1,234.50" and then 123450.
                return Convert.ToInt32(this.Value.ToString("N2").Replace(",", "").Replace(".", ""));
            }
        }
    }
}
