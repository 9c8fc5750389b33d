/*
 * Sends a subscription request as a POST to the "Subscription" custom API through the shared
 * mobile service client, and discards the response.
 */
using CarRadar.Api.Model;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace CarRadar.Services
{
    public class RestService : IRestService
    {
        public RestService()
        {

        }

        public async Task PostSubscrition(SubscriptionRequest request)
        {
           
            // Null means no extra query parameters. The default token makes the call
            // uncancellable, and exceptions propagate to the caller.
            await App.MobileServiceClient.InvokeApiAsync<SubscriptionRequest, object>(
           "Subscription", // The name of the controller.
           request,
           HttpMethod.Post,
           null,
           default(System.Threading.CancellationToken));
        }
    }
}
