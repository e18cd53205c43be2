/*
 * Flattens the account API's SubscriberInfo into the profile the app stores, stamping the read
 * time and putting empty lists where the API sent none.
 */
using System;
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Models
{
    /// <summary>
    /// The subscriber's profile as the app keeps it; RefreshTimestamp is the UTC time it was read.
    /// </summary>
    public class User
    {
        public string TelephoneNumber { get; set; }
        public string PersonalName { get; set; }
        public string Tariff { get; set; }
        public double Balance { get; set; }
        public DateTime RefreshTimestamp { get; set; }
        public List<Package> PrepaidPackages { get; set; }
        public List<Content<ResourceBalance>> ResourceBalances { get; set; }
        public List<Content<ResourceBalancesConversion>> ResourceBalancesConversions { get; set; }

        public static User CreateFrom(SubscriberInfo info)
        {
            // A null info gives a null User, so the call can take a missing profile straight from
            // a response.
            if (info == null)
            {
                return null;
            }

            // The lists are assigned, not copied, so the User shares them with info. For example,
            // a SubscriberInfo without PrepaidPackages yields an empty, non-null list.
            return new User
            {
                TelephoneNumber = info.TelephoneNumber,
                PersonalName = info.PersonalName,
                Tariff = info.Tariff,
                Balance = info.Balance,
                RefreshTimestamp = DateTime.UtcNow,
                PrepaidPackages = info.PrepaidPackages ?? new List<Package>(),
                ResourceBalances = info.ResourceBalances ?? new List<Content<ResourceBalance>>(),
                ResourceBalancesConversions = info.ResourceBalancesConversions ?? new List<Content<ResourceBalancesConversion>>()
            };
        }
    }
}
