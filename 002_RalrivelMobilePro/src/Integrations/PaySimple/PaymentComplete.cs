/*
 * Result of a finished payment as read back from the payment integration: amount paid, customer,
 * account and payment ids, payment type and status, last four digits and any error message.
 */
using System;

namespace Ralrivel.MobilePro.Integrations.PaySimple
{
    [Serializable]
    internal class PaymentComplete
    {
        public double AmountPaid { get; set; }
        public string CustomerId { get; set; }
        public int AccountId { get; set; }
        public int PaymentId { get; set; }
        public PaymentType PaymentType { get; set; }
        public string PaymentSubType { get; set; }
        public string PurchaseOrderNumber { get; set; }
        public PaymentStatus Status { get; set; }
        public string LastFour { get; set; }
        public string ErrorMessage { get; set; }
    }
}
