/*
 * Metadata of a service item: descriptions, features, price and flags, from which
 * SyncActivationStatus derives its activation status.
 */
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class Service : ICategorizable, IActivatable
    {
        public string Category { get; set; }
        public string ShortDescription { get; set; }
        public List<Feature> KeyFeatures { get; set; }
        public List<Feature> Features { get; set; }
        public string SiteUrl { get; set; }
        /// <summary>
        /// An option rather than a service.
        /// </summary>
        public bool Option { get; set; }
        public bool IsActivatable { get; set; }
        public bool IsButton { get; set; }
        public string Message { get; set; }
        public string ActivationPrice { get; set; }
        /// <summary>
        /// False when the subscriber's plan does not allow the service; null when not requested.
        /// </summary>
        public bool? TariffAvailability { get; set; }
        public ActivationStatus? ActivationStatus { get; set; }
        public bool DetailsReceived { get; set; }

        public void SyncActivationStatus()
        {
            // Checked in order: not being activatable wins, then only an explicit
            // TariffAvailability of false blocks, while null counts as available. For example,
            // IsActivatable true with TariffAvailability null gives CanBeActivated. The status
            // does not update by itself, so call this again after changing either flag.
            ActivationStatus = !IsActivatable ? Interfaces.ActivationStatus.CannotBeActivated
                : TariffAvailability == false ? Interfaces.ActivationStatus.CannotBeActivatedWithUserPlan
                : Interfaces.ActivationStatus.CanBeActivated;
        }
    }
}
