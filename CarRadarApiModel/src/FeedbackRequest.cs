/*
 * Carries a user's feedback text together with an e-mail address.
 */
namespace CarRadar.Api.Model
{
    public class FeedbackRequest
    {
        public string Content { get; set; }
        public string Email { get; set; }
    }
}
