/*
 * Builds a JSON body from AppHelper.Credentials, signs it with HMAC-SHA256 and posts it to a fixed
 * endpoint, returning the response text. The static constructor creates one shared HttpClient with
 * a 15-second timeout and sets TLS 1.2 before any request goes out. Each call clears the shared
 * client's default headers and sets them again, so the user agent, bearer key and signature always
 * belong to the current body. Every failure reaches the caller as a plain Exception, and its
 * message is the only detail kept.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Resources;

namespace MediaHelpers
{
    internal class ApiClient
    {
        private static readonly string API = StringTable.Resource254();
        private static readonly string PATH = StringTable.Resource255();
        /// <summary>
        /// Static readonly initializers run in textual order, so API and PATH are already set when
        /// URL is joined from them.
        /// </summary>
        private static readonly string URL = API + PATH;

        private const string SECRET = "YOUR_SIGNING_SECRET";
        /// <summary>
        /// This is replaced on every SendSignedRequestAsync call with the credential value, so the
        /// initial table value only lasts until the first send.
        /// </summary>
        private static string apiKey = StringTable.Resource225();
        private static readonly HttpClient _httpClient;

        static ApiClient()
        {
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            // ServicePointManager is process-wide, so this setting is not limited to this client.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// BitConverter.ToString gives uppercase hex pairs with a separator, for example 95
        /// characters for a 32-byte hash. That separator is replaced by one table string with
        /// another, and the result is lowercased.
        /// </summary>
        private static string ComputeSignature(string body, string secret)
        {
            var secretBytes = Encoding.UTF8.GetBytes(secret);
            var bodyBytes = Encoding.UTF8.GetBytes(body);
            using (var hmac = new HMACSHA256(secretBytes))
            {
                var hash = hmac.ComputeHash(bodyBytes);
                return BitConverter.ToString(hash).Replace(StringTable.Resource229(), StringTable.Resource36()).ToLowerInvariant();
            }
        }

        public static async Task<string> SendSignedRequestAsync()
        {
            try
            {
                var loginbodyTemplate = new Dictionary<string, string>
                {
                    [StringTable.Resource359()] = StringTable.Resource360()
                };

                // A missing credential becomes an empty string rather than a missing field, so the
                // body always has the same keys.
                loginbodyTemplate[StringTable.Resource361()] = AppHelper.Credentials.ContainsKey(StringTable.Resource273()) ? (string)AppHelper.Credentials[StringTable.Resource273()] : string.Empty;
                loginbodyTemplate[StringTable.Resource362()] = AppHelper.Credentials.ContainsKey(StringTable.Resource267()) ? (string)AppHelper.Credentials[StringTable.Resource267()] : string.Empty;
                apiKey = (string)AppHelper.Credentials[StringTable.Resource273()];

                // This one serialized string is both signed and sent, so the signature covers
                // exactly the bytes the server receives. Serializing again could change spacing or
                // order.
                string loginbodyTemplateJson = JsonConvert.SerializeObject(loginbodyTemplate);

                string signature = ComputeSignature(loginbodyTemplateJson, StringTable.Resource363());

                var content = new StringContent(loginbodyTemplateJson, Encoding.UTF8, StringTable.Resource352());

                // Default headers live on the shared client, so without Clear each call would add
                // another signature and user-agent value to the ones already there.
                _httpClient.DefaultRequestHeaders.Clear();
                _httpClient.DefaultRequestHeaders.Add(StringTable.Resource364(), AppHelper.UserAgent);
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(StringTable.Resource348(), apiKey);
                _httpClient.DefaultRequestHeaders.Add(StringTable.Resource365(), signature);

                using (var response = await _httpClient.PostAsync(URL, content))
                {
                    var responseBody = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        // This status-line message is kept unless the error body has a string
                        // under the message key.
                        string errorMessage = string.Format(StringTable.Resource366(), (int)response.StatusCode, response.ReasonPhrase);

                        if (!string.IsNullOrWhiteSpace(responseBody))
                        {
                            try
                            {
                                var errorObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseBody);
                                if (errorObj != null && errorObj.ContainsKey(StringTable.Resource235()))
                                {
                                    string serverMessage = errorObj[StringTable.Resource235()] as string;
                                    if (serverMessage != null)
                                        errorMessage = serverMessage;
                                }
                            }
                            catch { }
                        }

                        throw new Exception(errorMessage);
                    }

                    // A success status with an empty or blank body is still treated as a failure.
                    if (string.IsNullOrWhiteSpace(responseBody))
                    {
                        throw new Exception(StringTable.Resource367());
                    }

                    return responseBody;
                }
            }
            catch (HttpRequestException ex)
            {
                throw new Exception(StringTable.Resource368() + ex.Message);
            }
            catch (TaskCanceledException)
            {
                // This is raised when the 15-second timeout expires.
                throw new Exception(StringTable.Resource369());
            }
            catch (JsonException jex)
            {
                throw new Exception(StringTable.Resource370() + jex.Message);
            }
            catch (Exception ex)
            {
                // The exceptions thrown at 88 and 93 also end up here and are thrown again as a
                // new Exception with the same message.
                throw new Exception(ex.Message);
            }
        }
    }
}
