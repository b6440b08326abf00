/*
 * Exposes a Facebook token only as its string form.
 */
namespace GardaRia.Models
{
    public interface IFacebookToken
    {
        string TokenString { get; }
    }
}
