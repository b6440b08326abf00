/*
 * Payment modes a discount can use: gradual, upfront, or free trial.
 */
namespace GardaRia.Models.IAP
{
    public enum ProductDiscountPaymentMode
    {
        PayAsYouGo,
        PayUpFront,
        FreeTrial
    }
}
