/*
 * Reads all cookies as System.Net.Cookie objects, and deletes them either for one domain or all at
 * once.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace GardaRia.Adapters
{
    public interface ICookieAdapter
    {
        Task<IEnumerable<Cookie>> GetAllAsync();

        Task DeleteAllAsync(string domain);

        Task DeleteAllAsync();
    }
}
