/*
 * Facebook log-in for the requested permissions, returning a token, and log-out, returning a bool.
 */
using GardaRia.Models;
using System.Threading.Tasks;

namespace GardaRia.Adapters
{
    public interface IFacebookLoginAdapter
    {
        Task<IFacebookToken> LogInAsync(string[] permissions);
        Task<bool> LogOut();
    }
}
