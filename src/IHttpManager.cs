/*
 * Declares creating an HttpClient for a given base URL string.
 */
using System.Net.Http;

namespace footprint
{
    public interface IHttpManager
    {
        HttpClient createClient(string BaseUrl);
    }
}
