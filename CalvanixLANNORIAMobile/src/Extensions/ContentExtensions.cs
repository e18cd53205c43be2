/*
 * Decides whether content items from the content service hold their full details, and merges a
 * detailed copy into a summary one. Each IsComplete overload treats Id 0 as complete and a null
 * item as incomplete, and CompleteWith copies over the fields that IsComplete looks at. Link lists
 * can also be turned into a lookup by link type, and items can be grouped into categories.
 */
using System.Collections.Generic;
using System.Linq;

using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Extensions
{
    public static class ContentExtensions
    {
        public static bool IsComplete<T>(this Content<T> @this) => @this?.Id == 0L || @this?.Description.IsPresent() == true;

        public static bool IsComplete(this Content<Plan> @this) => @this?.Id == 0L || @this?.Metadata?.Features?.ArePresent() == true;

        public static bool IsComplete(this Content<Service> @this) => @this?.Id == 0L || @this?.Metadata?.DetailsReceived == true;

        /// <summary>
        /// With no existing item, the incoming one is used as is after its activation status is
        /// synced. Otherwise Description and Features are copied onto the existing instance, which
        /// is returned, and DetailsReceived is set so IsComplete reports true for it.
        /// </summary>
        public static Content<Service> CompleteWith(this Content<Service> @this, Content<Service> value)
        {
            if (@this == null)
            {
                value.Metadata.SyncActivationStatus();

                return value;
            }

            @this.Description = value.Description;
            @this.Metadata.Features = value.Metadata.Features;

            @this.Metadata.DetailsReceived = true;

            return @this;
        }

        /// <summary>
        /// Only Features are copied for plans, which is all IsComplete checks for them.
        /// </summary>
        public static Content<Plan> CompleteWith(this Content<Plan> @this, Content<Plan> value)
        {
            if (@this == null)
            {
                return value;
            }

            @this.Metadata.Features = value.Metadata.Features;

            return @this;
        }

        /// <summary>
        /// A null input or a null list gives null. Each link's ExternalId is cast to LinkType to
        /// form the key, so two links with the same ExternalId make ToDictionary throw.
        /// </summary>
        public static Dictionary<LinkType, string> ToDictionary(this ContentList<Link> @this)
        {
            return @this?.List?.ToDictionary(x => (LinkType)x.ExternalId, x => x.Metadata.LinkUrl);
        }

        /// <summary>
        /// Produces one Category per distinct Metadata.Category, in the order each category first
        /// appears in the source.
        /// </summary>
        public static List<Category<T>> ToCategoryList<T>(this IEnumerable<Content<T>> @this)
            where T: ICategorizable
        {
            return @this
                .GroupBy(x => x.Metadata.Category)
                .Select(x => new Category<T>(x))
                .ToList();
        }
    }
}
