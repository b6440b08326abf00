/*
 * Calendar units in which a subscription period is counted.
 */
namespace GardaRia.Models.IAP
{
    public enum ProductPeriodUnit
    {
        Day,
        Week,
        Month,
        Year
    }
}
