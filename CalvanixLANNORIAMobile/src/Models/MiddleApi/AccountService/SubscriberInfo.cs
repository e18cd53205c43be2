using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
    /// <summary>
    /// The subscriber's profile as the account API returns it; User.CreateFrom flattens it.
    /// </summary>
    public class SubscriberInfo
    {
        public string TelephoneNumber { get; set; }
        public string PersonalName { get; set; }
        public string Tariff { get; set; }
        public double Balance { get; set; }
        public List<Package> PrepaidPackages { get; set; }
        public List<Content<ResourceBalance>> ResourceBalances { get; set; }
        public List<Content<ResourceBalancesConversion>> ResourceBalancesConversions { get; set; }
    }
}
