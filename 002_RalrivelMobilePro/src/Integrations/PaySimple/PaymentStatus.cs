/*
 * Payment states: authorized, failed, posted or cancelled.
 */
namespace Ralrivel.MobilePro.Integrations.PaySimple
{
    enum PaymentStatus
    {
        Authorized, Failed, Posted, Cancelled
    }
}
