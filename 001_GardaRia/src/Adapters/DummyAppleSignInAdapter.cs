/*
 * An Apple sign-in adapter that does nothing: callbacks are never handled, and sign-in completes
 * with a null identity.
 */
using GardaRia.Models;
using System.Threading.Tasks;

namespace GardaRia.Adapters
{
    public class DummyAppleSignInAdapter : IAppleSignInAdapter
    {
        public bool Callback(string url)
        {
            return false;
        }

        public Task<AppleIdentityModel> SignInAsync()
        {
            return Task.FromResult<AppleIdentityModel>(null);
        }
    }
}
