/*
 * Plain data classes that carry a checkout request. CheckoutModel holds the plan choice, coupon,
 * interval, payment type and origin, and it branches into a BilletModel or a CieloCheckoutModel.
 * The card branch nests a customer and a payment, and the payment in turn nests the recurrence
 * settings and the card. None of the classes validates or derives anything, so any required-field
 * rules live wherever these objects are filled or read.
 */
using System;

namespace Guardian.PCL.Models
{
    /// <summary>
    /// Top-level request; BilletModel and CieloCheckoutModel are separate nested objects, and both
    /// may be set or left null, since nothing here enforces one payment branch.
    /// </summary>
    public class CheckoutModel
    {
        public CheckoutModel()
        {
        }

        public String ParentId { get; set; }
        public String PlanId { get; set; }
        public bool ChangePlan { get; set; }
        public String Cupom { get; set; }
        public String Interval { get; set; }
        public String PaymentType { get; set; }
        public String PaymentOrigin { get; set; }
        public String CardCpf { get; set; }
        public Boolean UseDigibleKeys { get; set; }
        public BilletModel BilletModel { get; set; }
        public CieloCheckoutModel CieloCheckoutModel { get; set; }
    }

    public class BilletModel
    {
        public BilletModel()
        {
        }

        public String BilletCpf { get; set; }
        public String BillitPhone { get; set; }
    }

    public class CieloCheckoutModel
    {
        public CieloCheckoutModel()
        {
        }

        public String MerchantOrderId { get; set; }
        public CustomerModel Customer { get; set; }
        public PaymentModel Payment { get; set; }
    }

    public class CustomerModel
    {
        public CustomerModel()
        {
        }

        public String Name { get; set; }
    }

    public class CreditCardModel
    {
        public CreditCardModel()
        {
        }

        public String CardNumber { get; set; }
        public Boolean SaveCard { get; set; }
        public String Holder { get; set; }
        public String ExpirationDate { get; set; }
        public String SecurityCode { get; set; }
        public String Brand { get; set; }
    }

    public class RecurrentPaymentModel
    {
        public RecurrentPaymentModel()
        {
        }

        public Boolean AuthorizeNow { get; set; }
        public String StartDate { get; set; }
        public String Interval { get; set; }
    }

    public class PaymentModel
    {
        public PaymentModel()
        {
        }

        public String Type { get; set; }
        /// <summary>
        /// Amount and Installments are integers, so the caller must already have converted any
        /// price into whole units before setting them.
        /// </summary>
        public int Amount { get; set; }
        public int Installments { get; set; }
        public Boolean Recurrent { get; set; }
        public String SoftDescriptor { get; set; }
        /// <summary>
        /// RecurrentPayment is only a nested object; nothing ties it to the Recurrent flag above,
        /// so the two can disagree unless the caller keeps them consistent.
        /// </summary>
        public RecurrentPaymentModel RecurrentPayment { get; set; }
        /// <summary>
        /// Holds the raw card number and security code as plain strings alongside the SaveCard
        /// flag.
        /// </summary>
        public CreditCardModel CreditCard { get; set; }
    }


}
