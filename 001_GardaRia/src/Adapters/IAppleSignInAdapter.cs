/*
 * Apple sign-in that returns an identity model, plus a URL callback handler that returns a bool.
 */
using GardaRia.Models;
using System.Threading.Tasks;

namespace GardaRia.Adapters
{
    public interface IAppleSignInAdapter
    {
        Task<AppleIdentityModel> SignInAsync();
        bool Callback(string url);
    }
}
