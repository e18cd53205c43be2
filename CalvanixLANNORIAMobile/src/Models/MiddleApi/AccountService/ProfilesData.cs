/*
 * Aggregates what GetProfilesAsync returns: account profiles, account items, a balance and
 * subscriber infos. AccountProfile, AccountItems and Metadata are declared here as empty classes,
 * so they carry no data of their own.
 */
using System;
using System.Collections.Generic;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
  public class ProfilesData
  {
    public Shared.ContentList<AccountProfile> AccountProfiles { get; set; }
    public AccountItems AccountItems { get; set; }
    public Metadata Balance { get; set; }
    public List<SubscriberInfo> Profiles { get; set; }
    /// <summary>
    /// UTC time at which the app received the profiles.
    /// </summary>
    public DateTime RefreshTimestamp { get; set; }
  }

  public class AccountProfile { }

  public class AccountItems { }

  public class Metadata { }
}
