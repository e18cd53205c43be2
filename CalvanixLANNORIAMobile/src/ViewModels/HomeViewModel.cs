/*
 * Loads the home screen's data: the city list with the selected city, the large and small banner
 * lists, company news and the link service. RefreshAsync runs all of these at once. Each helper
 * sends one content request and replaces its bound property only when the base class's IsModified
 * check reports a change, so data that has not changed raises no change notification. A call made
 * while a refresh is running returns at once. Any exception from the parallel loads goes to
 * HandleThrownException and does not leave RefreshAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using ReactiveUI;

using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// Busy flag used as an atomic lock: 0 means idle and 1 means a refresh is running. It is
        /// read and written only through Interlocked.
        /// </summary>
        private int _isBusy = 0;

        private Content<City> _currentCity;
        private List<Content<City>> _cities;

        private List<Content<Banner>> _largeBanners;
        private List<Content<Banner>> _smallBanners;

        private List<Content<Article>> _companyNews;

        public Content<City> CurrentCity
        {
            get => _currentCity;
            set
            {
                // A null city is ignored, so the previous selection and the stored setting stay as
                // they are.
                if (value == null) return;

                // The title is written to settings before the change notification, so subscribers
                // that react to the change already see the stored value.
                Settings.City = value.Title;

                this.RaiseAndSetIfChanged(ref _currentCity, value);
            }
        }

        public List<Content<City>> Cities
        {
            get => _cities;
            set => this.RaiseAndSetIfChanged(ref _cities, value);
        }

        public List<Content<Banner>> LargeBanners
        {
            get => _largeBanners;
            set => this.RaiseAndSetIfChanged(ref _largeBanners, value);
        }

        public List<Content<Banner>> SmallBanners
        {
            get => _smallBanners;
            set => this.RaiseAndSetIfChanged(ref _smallBanners, value);
        }

        public List<Content<Article>> CompanyNews
        {
            get => _companyNews;
            set => this.RaiseAndSetIfChanged(ref _companyNews, value);
        }

        public async Task RefreshAsync(CancellationToken cancellationToken = default)
        {
            // CompareExchange returns the flag's prior value. A result of 1 means another call
            // holds the lock, so this call leaves without touching IsRefreshing.
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)//"== 0" so if it has no changes it is still 1 and will stop all over loads
                return;

            IsRefreshing = true;

            // Each helper starts running when it is added to the list, so all five loads run at
            // the same time before anything is awaited.
            var tasks = new List<Task>
            {
                RefreshCitiesAsync(cancellationToken),
                RefreshLBannersAsync(cancellationToken),
                RefreshSBannersAsync(cancellationToken),

                RefreshCompanyNewsAsync(cancellationToken),

                LinkService.LoadAsync(cancellationToken)
            };

            try
            {
                // Awaiting WhenAll rethrows only the first failed task's exception. By then the
                // other loads have completed and kept whatever they already assigned.
                await Task.WhenAll(tasks);
            }
            catch (Exception ex)
            {
                HandleThrownException(ex);
            }
            finally
            {
                IsRefreshing = false;

                // Releasing the lock in finally lets the next RefreshAsync run even after a
                // failure or cancellation.
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        private async Task RefreshCitiesAsync(CancellationToken cancellationToken = default)
        {
            ContentList<City> result = null;

            try
            {
                // If the request throws, result stays null, the finally block skips the update and
                // the exception passes on to RefreshAsync.
                result = await _contentService.GetAllAsync<City>("cities", orderBy: "title", cancellationToken: cancellationToken);
            }
            finally
            {
                if (result != null && IsModified(Cities, result.List, result.StatusCode))
                {
                    // Cities is assigned first because the location service picks the current city
                    // from the new list.
                    Cities = result.List;

                    CurrentCity = await _locationService.GetLastCityOrDefaultAsync(Cities);
                }
            }
        }

        private async Task RefreshLBannersAsync(CancellationToken cancellationToken = default)
        {
            var result = await _contentService.GetAllAsync<Banner>("slider", orderBy: "priority", cancellationToken: cancellationToken);

            if (IsModified(LargeBanners, result.List, result.StatusCode))
                LargeBanners = result.List;
        }

        private async Task RefreshSBannersAsync(CancellationToken cancellationToken = default)
        {
            var result = await _contentService.GetAllAsync<Banner>("minibanners", orderBy: "priority", cancellationToken: cancellationToken);

            if (IsModified(SmallBanners, result.List, result.StatusCode))
                SmallBanners = result.List;
        }

        private async Task RefreshCompanyNewsAsync(CancellationToken cancellationToken = default)
        {
            var result = await _contentService.GetAllAsync<Article>("news", 1, 2, orderBy: "publishDate&desc", cancellationToken: cancellationToken);

            if (IsModified(CompanyNews, result.List, result.StatusCode))
                CompanyNews = result.List;
        }

        //Properties
        public ILinkService LinkService { get; } = ServiceLocator.Instance.Get<ILinkService>();
    }
}
