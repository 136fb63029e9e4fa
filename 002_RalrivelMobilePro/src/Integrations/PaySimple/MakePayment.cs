/*
 * Payment request holding the customer, a text total, a description and a purchase order number;
 * by default it names this app, returns through the app's callback scheme and locks the amount.
 */
using System;

namespace Ralrivel.MobilePro.Integrations.PaySimple
{
    [Serializable]
    internal class MakePayment
    {
        public String AppName { get; set; } = "MobilePro";
        public Customer Customer { get; set; }
        public string Total { get; set; }
        public string Description { get; set; }
        public string PurchaseOrderNumber { get; set; }
        public string CallbackURL { get; set; } = "fpmobilepro://paymentcomplete";
        public bool DisableAmountChange { get; set; } = true;
    }
}
