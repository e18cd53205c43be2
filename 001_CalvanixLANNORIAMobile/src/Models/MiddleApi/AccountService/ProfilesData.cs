namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
  /// <summary>
  /// Groups the profile list, account items and balance returned by one profile request.
  /// </summary>
  public class ProfilesData
  {
    public Shared.ContentList<AccountProfile> AccountProfiles { get; set; }
    public AccountItems AccountItems { get; set; }
    public Metadata Balance { get; set; }
  }
}
