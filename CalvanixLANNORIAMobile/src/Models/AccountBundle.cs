using System.Collections.Generic;

namespace Calvanix.LANNORIA.Mobile.Models
{
  /// <summary>
  /// Pairs a linked account's phone number with its display name.
  /// </summary>
  public class AccountBundle
  {
    public string PhoneNumber { get; set; }
    public string AccountName { get; set; }
    /// <summary>
    /// The numbers linked to the main one.
    /// </summary>
    public List<Account> Accounts { get; set; }
    public AccountBundle(string phoneNumber, string accountName)
    {
      this.PhoneNumber = phoneNumber;
      this.AccountName = accountName;
    }

    /// <summary>
    /// The main number first, then the linked ones.
    /// </summary>
    public static List<Account> CreateFullAccountList(AccountBundle bundle)
    {
      var accounts = new List<Account>();
      if (bundle == null)
      {
        return accounts;
      }
      accounts.Add(new Account { PhoneAdditional = bundle.PhoneNumber, NameAccountAdditional = bundle.AccountName });
      accounts.AddRange(bundle.Accounts ?? new List<Account>());
      return accounts;
    }
  }
}
