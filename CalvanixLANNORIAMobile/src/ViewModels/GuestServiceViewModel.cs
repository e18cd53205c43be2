/*
 * Shows one service, found by internal id or, when that id is 0, by external id. It first looks in
 * the list view model held in InnerViewModel and returns that item when IsComplete accepts it.
 * Otherwise it fetches the item from the "services" collection and merges it into the local one
 * with CompleteWith. Overlapping refreshes are dropped by an Interlocked busy flag, and a NotFound
 * error gets its own message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class GuestServiceViewModel : BaseViewModel, IServiceViewModel
    {
        //refresh
        private int _isBusy;

        //display
        private Content<Service> _service;

        public GuestServiceListViewModel InnerViewModel { get; set; }

        public Content<Service> Service
        {
            get => _service;
            set => this.RaiseAndSetIfChanged(ref _service, value);
        }

        /// <summary>
        /// Null while no InnerViewModel is set, so both lookups below then start from null.
        /// </summary>
        public IEnumerable<Content<Service>> AllServices => InnerViewModel?.AllServices;

        public async Task RefreshAsync(long serviceId, long serviceExternalId, CancellationToken cancellationToken = default)
        {
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }
            IsRefreshing = true;

            try
            {
                // A serviceId of 0 means no internal id; for example, RefreshAsync(0, 42) looks up
                // external id 42.
                Service = serviceId == 0
                    ? await GetServiceByExternalIdAsync(serviceExternalId, cancellationToken)
                    : await GetServiceByIdAsync(serviceId, cancellationToken);
            }
            catch (Exception e)
            {
                // Only NotFound gets a custom message; other statuses go to HandleThrownException
                // without an override.
                var message = new Dictionary<HttpStatusCode, string>
                {
                    [HttpStatusCode.NotFound] = "Здесь должно было быть описание услуги, но мы его не нашли"
                };
                HandleThrownException(e, message);
            }
            finally
            {
                IsRefreshing = false;
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        private async Task<Content<Service>> GetServiceByIdAsync(long id, CancellationToken cancellationToken = default)
        {
            var inner = AllServices?.FirstOrDefault(x => x.Id == id);
            // inner is null when InnerViewModel is unset or holds no match, and it is passed to
            // IsComplete and CompleteWith as is.
            if (inner.IsComplete())
            {
                return inner;
            }
            
            // Reached only when the local item is missing or incomplete; the remote item is
            // combined with it rather than simply replacing it.
            var remote = await _contentService.GetByIdAsync<Service>("services", id, cancellationToken: cancellationToken);
            return inner.CompleteWith(remote);
        }

        private async Task<Content<Service>> GetServiceByExternalIdAsync(long externalId, CancellationToken cancellationToken = default)
        {
            var inner = AllServices?.FirstOrDefault(x => x.ExternalId == externalId);
            if (inner.IsComplete())
            {
                return inner;
            }
            
            var remote = await _contentService.GetByExternalId<Service>("services", externalId, cancellationToken: cancellationToken);
            return inner.CompleteWith(remote);
        }
    }
}
