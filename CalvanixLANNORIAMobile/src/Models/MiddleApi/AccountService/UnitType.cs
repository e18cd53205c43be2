/*
 * Aliases share codes: Seconds and Time are 1, Sms is 2, and Bytes and Traffic are 3.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
  public enum UnitType
  {
    Minutes = 1,
    Messages,
    Megabytes,
    Bytes = Megabytes,
    Seconds = Minutes,
    Money = 4,
    Sms = Messages,
    Traffic = Megabytes,
    Time = Minutes
  }
}
