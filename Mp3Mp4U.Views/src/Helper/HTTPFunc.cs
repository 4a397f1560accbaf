/*
 * A one-shot GET that reports failure inside its result instead of throwing: HttpGetSimple fills
 * ResponseBody on a success status, and otherwise fills Message for a bad status, a timeout or any
 * other exception.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Mp3Mp4U.Helper
{
    public class HttpResult
    {
        /// <summary>
        /// The page's text; null when the request failed.
        /// </summary>
        public string ResponseBody { get; set; }

        /// <summary>
        /// Why the request failed.
        /// </summary>
        public string Message { get; set; }
    }

    public static class HTTPFunc
    {
        public static async Task<HttpResult> HttpGetSimple(string url, string accept, string referer, int timeoutSeconds, string userAgent)
        {
            var result = new HttpResult();
            try
            {
                // Each call gets a new client that carries this call's timeout, and the client is
                // disposed when the call ends.
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(timeoutSeconds) })
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    // TryAddWithoutValidation takes the values without format checks, so an
                    // unusual user-agent string is sent as given.
                    request.Headers.TryAddWithoutValidation("Accept", accept);
                    request.Headers.TryAddWithoutValidation("Referer", referer);
                    request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                    using (var response = await client.SendAsync(request))
                    {
                        // A non-success status leaves ResponseBody null and sets Message to the
                        // code and reason, for example "404 Not Found".
                        if (!response.IsSuccessStatusCode)
                        {
                            result.Message = (int)response.StatusCode + " " + response.ReasonPhrase;
                            return result;
                        }
                        result.ResponseBody = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // A client timeout also lands here, as a TaskCanceledException, so Message holds
                // its text and ResponseBody stays null.
                result.Message = ex.Message;
            }
            return result;
        }
    }
}
