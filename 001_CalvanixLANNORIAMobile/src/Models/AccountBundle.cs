namespace Calvanix.LANNORIA.Mobile.Models
{
  /// <summary>
  /// Pairs a linked account's phone number with its display name.
  /// </summary>
  public class AccountBundle
  {
    public string PhoneNumber { get; set; }
    public string AccountName { get; set; }
    public AccountBundle(string phoneNumber, string accountName)
    {
      this.PhoneNumber = phoneNumber;
      this.AccountName = accountName;
    }
  }
}
