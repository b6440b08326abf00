/*
 * Asynchronously finds an auth token and processes one passed in.
 */
using System.Threading.Tasks;
using GardaRia.Adapters;

namespace GardaRia.Services.Authorization
{
    public interface IAuthTokenProvider
    {
        Task<string> FindAuthTokenAsync();
        Task ProcessAuthTokenAsync(string authToken);
    }
}
