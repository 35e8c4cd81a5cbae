/*
 * Builds endpoint URLs from the settings' base URL and talks to the web service over one
 * HttpClient shared by every instance. DownloadAsync streams a response into the caller's stream
 * and reports progress as it goes. PostNonEncryptedAsync sends a string dictionary as JSON and
 * reads a string dictionary back.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace VectorEditor.Core.Service.EvbevelWebApi
{
    public enum ApiEndpoint
    {
        BugReport,
        Activate,
        LatestVersion,
        Download
    }

    /// <summary>
    /// Talks JSON to the product's web service at the base URL of the settings.
    /// </summary>
    public class WebApiClient
    {
        /// <summary>
        /// Shared across calls and instances, so connections are reused rather than opened for each
        /// request.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        public static string PathOf(ApiEndpoint endpoint)
        {
            switch (endpoint)
            {
                case ApiEndpoint.BugReport: return "api/bugreport";
                case ApiEndpoint.Activate: return "api/activate";
                case ApiEndpoint.LatestVersion: return "api/latest";
                // Download and any value outside the enum both map to this path.
                default: return "api/download";
            }
        }

        /// <summary>
        /// The path is resolved as a relative URI. With a base that ends in a slash, the path is
        /// appended; without one, the base's last segment is replaced, so a base ending in /v1
        /// gives /api/... at the host root.
        /// </summary>
        public Uri UrlOf(ApiEndpoint endpoint) => new Uri(new Uri(GlobalServices.Settings.WebApiBaseUrl), PathOf(endpoint));

        /// <summary>
        /// Downloads the endpoint's answer into the stream, reporting the bytes so far and the total
        /// (0 when unknown).
        /// </summary>
        public async Task DownloadAsync(ApiEndpoint endpoint, System.IO.Stream output, Action<long, long> progress, CancellationToken ct)
        {
            // Only the headers are awaited, so the body is streamed instead of buffered; a failure
            // status throws before anything is written.
            using (var response = await http.GetAsync(UrlOf(endpoint), HttpCompletionOption.ResponseHeadersRead, ct))
            {
                response.EnsureSuccessStatusCode();
                // A total of 0 means the length is unknown.
                var total = response.Content.Headers.ContentLength ?? 0;
                using (var input = await response.Content.ReadAsStreamAsync(ct))
                {
                    var buffer = new byte[81920];
                    long done = 0;
                    int n;
                    // Progress runs after each written chunk of at most 81920 bytes, and
                    // cancellation is checked on every read and write. The output stream is
                    // neither flushed nor closed here.
                    while ((n = await input.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, n, ct);
                        done += n;
                        progress(done, total);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the fields as a JSON object; throws when the service answers with an error.
        /// </summary>
        public async Task<Dictionary<string, string>> PostNonEncryptedAsync(ApiEndpoint endpoint, Dictionary<string, string> fields, CancellationToken ct)
        {
            // The fields are sent as one flat JSON object of strings.
            var content = new StringContent(JsonSerializer.Serialize(fields), Encoding.UTF8, "application/json");
            using (var response = await http.PostAsync(UrlOf(endpoint), content, ct))
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                response.EnsureSuccessStatusCode();
                // An empty or blank body gives an empty dictionary. JSON whose values are not all
                // strings makes Deserialize throw a JsonException.
                return string.IsNullOrWhiteSpace(body) ? new Dictionary<string, string>() : JsonSerializer.Deserialize<Dictionary<string, string>>(body);
            }
        }
    }
}
