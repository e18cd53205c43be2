/*
 * Carries the subscriber's profile as the metadata of the item GetProfileAsync returns.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
    public class SubscriberInfoMetadata
    {
        public SubscriberInfo SubscriberInfo { get; set; }
    }
}
