/*
 * Loads one service for a detail view and switches it on or off. It takes the service from the
 * list view model's loaded data when that is available. Otherwise it asks the account service. If
 * the result is incomplete, it fills the gaps with content from the "services" collection.
 * Toggling either updates the shown service's status directly or, when a list view model is
 * attached, refreshes that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class UserServiceViewModel : BaseViewModel, IServiceViewModel, IUserViewModel
    {
        #region Fields

        private readonly IAccountService _accountService = ServiceLocator.Instance.Get<IAccountService>();
        /// <summary>
        /// 0 means idle and 1 means loading, changed only through Interlocked.
        /// </summary>
        private int _isBusy;
        private Content<Service> _service;

        #endregion

        #region Properties

        public string Username { get; set; }

        /// <summary>
        /// Optional. When set, lookups reuse its loaded services and toggles refresh it.
        /// </summary>
        public UserServiceListViewModel InnerViewModel { get; set; }

        public Content<Service> Service
        {
            get => _service;
            set => this.RaiseAndSetIfChanged(ref _service, value);
        }

        /// <summary>
        /// Null without an InnerViewModel or before it has loaded.
        /// </summary>
        public IEnumerable<Content<Service>> AllServices => InnerViewModel?.AllServices;

        #endregion Properties

        #region Methods

        public async Task RefreshAsync(long serviceId, long serviceExternalId, CancellationToken cancellationToken = default)
        {
            // A call made during a running load returns at once without loading.
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            IsRefreshing = true;
            try
            {
                // A nonzero serviceId wins. For example, (0, 42) looks the service up by external
                // id 42.
                Service = serviceId != 0 ?
                    await GetServiceByIdAsync(serviceId, cancellationToken)
                    : await GetServiceByExternalIdAsync(serviceExternalId, cancellationToken);
            }
            catch (Exception ex) when (ex.IsUnauthorized())
            {
                throw;
            }
            catch (Exception ex)
            {
                // A NotFound response gets its own message. Other statuses get the default
                // handling.
                HandleThrownException(ex, new Dictionary<HttpStatusCode, string>()
                {
                    [HttpStatusCode.NotFound] = "Здесь должно было быть описание услуги, но мы его не нашли",
                });
            }
            finally
            {
                IsRefreshing = false;
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        public async Task ToggleServiceAsync(long externalId, bool state, CancellationToken cancellationToken = default)
        {
            await _accountService.ToggleServiceAsync(Username, externalId, state, cancellationToken);

            // With no list to reload, the status is set locally. Switching off gives
            // CanBeActivated, not a deactivated state.
            if (InnerViewModel is null)
            {
                Service.Metadata.ActivationStatus = state ? ActivationStatus.Activated : ActivationStatus.CanBeActivated;
            }
            else
            {
                // Only the list is reloaded here, and Service keeps the object it already holds.
                await InnerViewModel.RefreshAsync(cancellationToken);
            }
        }

        private async Task<Content<Service>> GetServiceByIdAsync(long id, CancellationToken cancellationToken = default)
        {
            // When the list holds no match, or there is no list, FirstOrDefault gives null and the
            // account service is called.
            var service = InnerViewModel?.AllServices?.FirstOrDefault(x => x.Id == id) ?? await _accountService.GetServiceByIdAsync(Username, id, cancellationToken);
            // An incomplete service is merged with the content-service copy, fetched with the
            // default cache mode.
            return service.IsComplete() ? service : service.CompleteWith(
                await _contentService.GetByIdAsync<Service>("services", id, CacheMode.Default, cancellationToken));
        }

        private async Task<Content<Service>> GetServiceByExternalIdAsync(long externalId, CancellationToken cancellationToken = default)
        {
            // Same lookup as by Id, but it matches on ExternalId.
            var service = InnerViewModel?.AllServices?.FirstOrDefault(x => x.ExternalId == externalId) ?? await _accountService.GetServiceByExternalIdAsync(Username, externalId, cancellationToken);
            return service.IsComplete() ? service : service.CompleteWith(
                await _contentService.GetByExternalId<Service>("services", externalId, CacheMode.Default, cancellationToken));
        }

        #endregion
    }
}
