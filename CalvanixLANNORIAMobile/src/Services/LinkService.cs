/*
 * Loads link entries from the content service's "links" list once, caches them in a dictionary
 * keyed by LinkType, and serves them by type. Get returns null until a load has succeeded, or when
 * a type is absent. LoadSafelyAsync swallows every load failure, so callers can carry on without
 * links.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Services
{
    public class LinkService : ILinkService
    {
        private Dictionary<LinkType, string> _linksByExternalId;

        public async Task LoadAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Skips reloading once the dictionary holds entries, so repeated calls cost no network
            // request.
            if (_linksByExternalId.ArePresent())
            {
                return;
            }
            // NetworkElseCache falls back to cached content when the network request fails.
            ContentList<Models.MiddleApi.ContentService.Link> contentList = await ServiceLocator.Instance.Get<IContentService>().GetAllAsync<Models.MiddleApi.ContentService.Link>("links", cacheMode: CacheMode.NetworkElseCache, cancellationToken: cancellationToken);
            
            _linksByExternalId = contentList.ToDictionary();
        }

        public async Task LoadSafelyAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                await LoadAsync(cancellationToken);
            }
            catch
            {
                // Ignore
            }
        }
        
        public string Get(LinkType type)
        {
            if (_linksByExternalId.AreMissing())
            {
                return null;
            }

            if (_linksByExternalId.TryGetValue(type, out string value))
            {
                return value;
            }
            return null;
        }
    }
}
