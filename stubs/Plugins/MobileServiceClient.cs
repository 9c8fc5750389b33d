// Stand-in for the Azure mobile apps client (Microsoft.Azure.Mobile.Client), which NuGet does not serve
// here: a small working replacement of the custom-API calls over HttpClient and Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceClient
    {
        private readonly HttpClient _http;
        private readonly string _url;
        private string _installationId;

        /// <summary>
        /// The last handler is the innermost one; those before it must be DelegatingHandlers.
        /// </summary>
        public MobileServiceClient(string url, params HttpMessageHandler[] handlers)
        {
            _url = url;
            // With no handlers, Aggregate throws here, and a DelegatingHandler left last has no
            // inner handler; the Azure client adds its own HttpClientHandler in both cases.
            var handler = handlers.Reverse().Aggregate((inner, outer) =>
            {
                ((DelegatingHandler)outer).InnerHandler = inner;
                return outer;
            });
            _http = new HttpClient(handler);
        }

        /// <summary>
        /// Made once for this installation and kept in a file beside the app.
        /// </summary>
        public string InstallationId
        {
            get
            {
                if (_installationId != null) return _installationId;
                var file = Path.Combine(AppContext.BaseDirectory, "installation-id");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString());
                return _installationId = File.ReadAllText(file);
            }
        }

        public Task<U> InvokeApiAsync<T, U>(string apiName, T body, CancellationToken cancellationToken = default) =>
            InvokeApiAsync<T, U>(apiName, body, HttpMethod.Post, null, cancellationToken);

        public Task<U> InvokeApiAsync<U>(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default) =>
            InvokeApiAsync<object, U>(apiName, null, method, parameters, cancellationToken);

        public async Task<U> InvokeApiAsync<T, U>(string apiName, T body, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default)
        {
            var query = parameters == null ? "" : "?" + string.Join("&", parameters.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value)}"));
            // The url is used as given, so it needs its trailing slash, and no ZUMO-API-VERSION
            // header is sent; the Azure client adds the slash and that header.
            var request = new HttpRequestMessage(method, $"{_url}api/{apiName}{query}");
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            using (var response = await _http.SendAsync(request, cancellationToken))
            {
                var content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new MobileServiceInvalidOperationException($"{method} api/{apiName}: {(int)response.StatusCode} {content}");
                return string.IsNullOrWhiteSpace(content) ? default : JsonConvert.DeserializeObject<U>(content);
            }
        }
    }

    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message) : base(message)
        {
        }
    }
}
