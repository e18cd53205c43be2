/*
 * Result of a feedback-service operation: a success flag and a message.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.FeedbackService
{
    public class OperationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
