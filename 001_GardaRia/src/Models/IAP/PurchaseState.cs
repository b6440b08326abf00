/*
 * States a purchase can be in, from purchasing and pending to refunded, ending with Unknown.
 */
namespace GardaRia.Models.IAP
{
    public enum PurchaseState
    {
        Purchased,
        Canceled,
        Refunded,
        Purchasing,
        Failed,
        Restored,
        Deferred,
        FreeTrial,
        PaymentPending,
        Unknown
    }
}
