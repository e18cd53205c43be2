/*
 * Feedback topics; Unknown is 0, and Outage, Bug and Review follow as 1 to 3.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.FeedbackService
{
  public enum Theme
  {
    Unknown = 0,
    Outage,
    Bug,
    Review
  }
}
