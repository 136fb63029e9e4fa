/*
 * Payment method: bank transfer (ACH) or credit card.
 */
namespace Ralrivel.MobilePro.Integrations.PaySimple
{
    enum PaymentType
    {
        ACH, CreditCard
    }
}
