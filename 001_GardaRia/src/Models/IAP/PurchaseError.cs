/*
 * Purchase failure reasons spanning billing availability, product lookup, user cancellation,
 * payment validity, ownership conflicts, service connectivity and timeouts, and changed store
 * terms.
 */
namespace GardaRia.Models.IAP
{
    public enum PurchaseError
    {
        BillingUnavailable,
        DeveloperError,
        ItemUnavailable,
        GeneralError,
        UserCancelled,
        AppStoreUnavailable,
        PaymentNotAllowed,
        PaymentInvalid,
        InvalidProduct,
        ProductRequestFailed,
        RestoreFailed,
        ServiceUnavailable,
        AlreadyOwned,
        NotOwned,
        FeatureNotSupported,
        ServiceDisconnected,
        ServiceTimeout,
        AppleTermsConditionsChanged
    }
}
