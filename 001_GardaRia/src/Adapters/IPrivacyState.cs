/*
 * Read-write flag recording whether tracking is allowed.
 */
namespace GardaRia.Adapters
{
    public interface IPrivacyState
    {
        bool TrackingAllowed { get; set; }
    }
}
