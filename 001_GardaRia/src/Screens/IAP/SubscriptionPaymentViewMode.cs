/*
 * States the subscription payment view can show, starting with Loading.
 */
namespace GardaRia.Screens.IAP
{
    public enum SubscriptionPaymentViewMode
    {
        Loading,
        Error,
        SubscriptionChooser,
        Subscribed
    }
}
