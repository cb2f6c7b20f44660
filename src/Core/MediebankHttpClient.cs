/*
 * Thin pass-through wrapper over an HttpClient, so the service depends only on
 * IMediebankHttpClient.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Mediebank.Optimizely.Core
{
    public class MediebankHttpClient : IMediebankHttpClient
    {
        /// <summary>
        /// Static, so constructing another instance replaces the client used by every instance.
        /// </summary>
        private static HttpClient _httpClient;

        public MediebankHttpClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }
        public async Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            return await _httpClient.GetAsync(requestUri);
        }
    }
}
