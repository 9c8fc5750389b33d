/*
 * Declares one asynchronous call that posts a subscription request.
 */
using CarRadar.Api.Model;
using System.Threading.Tasks;

namespace CarRadar.Services
{
    public interface IRestService
    {
        Task PostSubscrition(SubscriptionRequest request);
    }
}
