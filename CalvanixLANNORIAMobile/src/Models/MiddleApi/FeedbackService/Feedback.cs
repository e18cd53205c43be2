/*
 * A feedback message: the sender's phone number, email and name, plus a theme and the text.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.FeedbackService
{
    public class Feedback
    {
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
        public string Message { get; set; }
    }
}
