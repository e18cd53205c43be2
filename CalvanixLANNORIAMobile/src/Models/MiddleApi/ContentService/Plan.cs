/*
 * Metadata of a plan item: descriptions, key and full feature lists, site link, activation price
 * and status, and the criterion values a subscriber can set.
 */
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class Plan : IActivatable
    {
        public string ShortDescription { get; set; }
        public List<Feature> KeyFeatures { get; set; }
        public List<Feature> Features { get; set; }
        public string SiteUrl { get; set; }
        public string ActivationPrice { get; set; }
        public ActivationStatus? ActivationStatus { get; set; }
        /// <summary>
        /// The plan has criteria that the subscriber can choose.
        /// </summary>
        public bool TariffCriteria { get; set; }
        /// <summary>
        /// Values of all criteria in one flat list, each naming its own criterion.
        /// </summary>
        public List<CriteriaValue> TariffCriteriaValues { get; set; }
    }
}
