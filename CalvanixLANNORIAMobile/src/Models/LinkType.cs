/*
 * Long-valued keys in blocks starting at 10, 20, 30 and 50; BalanceTransfer, for example, is 32.
 */
namespace Calvanix.LANNORIA.Mobile.Models
{
  public enum LinkType : long
  {
    HowToJoin = 10,
    PlansPage,

    VK = 20,
    Facebook,
    Instagram,
    YouTube,
    Gismeteo,
    Calvanix,

    BankCard = 30,
    Qiwi,
    BalanceTransfer,

    TollFreeSupportTelephoneNumber = 50,
    CalrivikSupportTelephoneNumber
  }
}
