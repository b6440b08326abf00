/*
 * Describes a store subscription product through three read-only interfaces: the product with its
 * price, name and validity flag, an introductory discount, and a billing period. A discount
 * carries its own id, price, number of periods, payment mode, type and period.
 */
namespace GardaRia.Models.IAP
{
    public interface ISubscriptionProduct
    {
        #region Properties

        bool IsInvalid { get; }
        string Id { get; }
        string LocalizedPrice { get; }
        string Name { get; }
        string Description { get; }
        ISubscriptionProductDiscount IntroductoryPrice { get; }
        ISubscriptionProductPeriod SubscriptionPeriod { get; }
        #endregion
    }

    public interface ISubscriptionProductDiscount
    {
        #region Properties

        string Id { get; }
        long NumberOfPeriods { get; }
        ProductDiscountPaymentMode PaymentMode { get; }
        decimal Price { get; }
        string LocalizedPrice { get; }
        ISubscriptionProductPeriod SubscriptionPeriod { get; }
        ProductDiscountType Type { get; }
        #endregion
    }

    public interface ISubscriptionProductPeriod
    {
        /// <summary>
        /// Period length is NumberOfUnits times Unit; for example 3 with Month means three months.
        /// </summary>
        long NumberOfUnits { get; }
        ProductPeriodUnit Unit { get; }
    }
}
