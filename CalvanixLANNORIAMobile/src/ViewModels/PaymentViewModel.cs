/*
 * Loads the payment screen's banners from the "paymentBanners" content path and loads the link
 * service, running both at once under RefreshAsync. An Interlocked busy flag turns away
 * overlapping refreshes, and exceptions go to HandleThrownException. The banner list is replaced
 * only when IsModified reports a change.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using ReactiveUI;

using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class PaymentViewModel : BaseViewModel
    {
        private int _isBusy = 0;

        private List<Content<Banner>> _banners;

        public List<Content<Banner>> Banners
        {
            get => _banners;
            set => this.RaiseAndSetIfChanged(ref _banners, value);
        }

        public async Task RefreshAsync(CancellationToken cancellationToken = default)
        {
            // A prior value of 1 means a refresh is running. The call returns before touching
            // IsRefreshing, so the running refresh stays in charge of it.
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)//"== 0" so if it has no changes it is still 1 and will stop all over loads
                return;

            IsRefreshing = true;

            var tasks = new List<Task>
            {
                LinkService.LoadAsync(cancellationToken),
                RefreshBannersAsync(cancellationToken)
            };

            try
            {
                await Task.WhenAll(tasks);
            }
            catch (Exception ex)
            {
                HandleThrownException(ex);
            }
            finally
            {
                // Reset in finally, so the indicator clears even when a load fails.
                IsRefreshing = false;

                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        private async Task RefreshBannersAsync(CancellationToken cancellationToken = default)
        {
            // No orderBy is passed, so the banners keep the order the service returns.
            var result = await _contentService.GetAllAsync<Banner>("paymentBanners", cancellationToken: cancellationToken);

            if (IsModified(Banners, result.List, result.StatusCode))
                Banners = result.List;
        }

        //Properties
        public ILinkService LinkService { get; } = ServiceLocator.Instance.Get<ILinkService>();
    }
}
