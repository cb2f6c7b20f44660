/*
 * Abstraction over GET requests to the image bank API, sent relative to the configured base
 * address.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Mediebank.Optimizely.Core
{
    public interface IMediebankHttpClient
    {
        Task<HttpResponseMessage> GetAsync(string endpoint);
    }
}
