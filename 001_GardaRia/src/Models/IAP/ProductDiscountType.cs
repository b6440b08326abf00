/*
 * Kind of a product discount: introductory offer or subscription-level discount.
 */
namespace GardaRia.Models.IAP
{
    public enum ProductDiscountType
    {
        Introductory,
        Subscription
    }
}
