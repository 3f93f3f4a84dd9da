/*
 * Posts JSON through one HttpClient shared by all instances and returns the response body as text.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Milk
{
    public class Network
    {
        private static readonly HttpClient http = new HttpClient();

        public async Task<string> post(string uri, string json)
        {
            var response = await http.PostAsync(uri, new StringContent(json, Encoding.UTF8, "application/json"));
            // Throws HttpRequestException on a non-2xx status, so an error body never reaches the
            // caller.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }
}
