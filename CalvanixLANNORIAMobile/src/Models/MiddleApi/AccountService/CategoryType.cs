/*
 * Categories numbered from SubscriptionFee (1) to Others (7), leaving 0 unnamed.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
  public enum CategoryType
  {
    SubscriptionFee = 1,
    OneTimeService,
    UsefulService,
    Calls,
    Sms,
    Internet,
    Others
  }
}
