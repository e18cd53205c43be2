/*
 * Generic map screen model that loads the city list and a dictionary of TMarker items from the
 * content path given to the constructor. RefreshAsync runs both loads at once behind an
 * Interlocked busy flag and reports exceptions through HandleThrownException. It clears
 * IsRefreshing and the flag in finally. Subclasses choose the marker type and the path, and they
 * may override RefreshMarkersAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ReactiveUI;

using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class MapViewModel<TMarker> : BaseViewModel where TMarker : new()
    {
        protected readonly string _contentPath;

        /// <summary>
        /// Busy flag: 0 means idle and 1 means a refresh is running. It is protected, so subclasses
        /// share the same lock.
        /// </summary>
        protected int _isBusy = 0;

        private Content<City> _currentCity;
        private List<Content<City>> _cities;

        /// <summary>
        /// Markers are keyed by each content item's Id.
        /// </summary>
        private Dictionary<long, Content<TMarker>> _markers;

        public Content<City> CurrentCity
        {
            get => _currentCity;
            set
            {
                if (value == null) return;

                Settings.City = value.Title;

                this.RaiseAndSetIfChanged(ref _currentCity, value);
            }
        }

        public List<Content<City>> Cities
        {
            get => _cities;
            set => this.RaiseAndSetIfChanged(ref _cities, value);
        }

        public Dictionary<long, Content<TMarker>> Markers
        {
            get => _markers;
            set => this.RaiseAndSetIfChanged(ref _markers, value);
        }

        public MapViewModel(string contentPath)
        {
            _contentPath = contentPath;
        }

        public async Task RefreshAsync(CancellationToken cancellationToken = default)
        {
            // IsRefreshing is set before the busy check, so a rejected call has to reset it before
            // returning.
            IsRefreshing = true;

            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)//"== 0" so if it has no changes it is still 1 and will stop all over loads
            {
                IsRefreshing = false;

                return;
            }

            var tasks = new List<Task>
            {
                RefreshCitiesAsync(cancellationToken),
                RefreshMarkersAsync(cancellationToken)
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
                IsRefreshing = false;
    
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        protected async Task RefreshCitiesAsync(CancellationToken cancellationToken = default)
        {
            ContentList<City> result = null;

            try
            {
                // Unlike the home screen's city request, this one passes
                // CacheMode.CacheElseNetwork.
                result = await _contentService.GetAllAsync<City>("cities", orderBy: "title", cacheMode: CacheMode.CacheElseNetwork, cancellationToken: cancellationToken);
            }
            finally
            {
                if (result != null && IsModified(Cities, result.List, result.StatusCode))
                {
                    // The current city is chosen from result.List before Cities is replaced, so
                    // the lookup does not depend on the property being updated first.
                    CurrentCity = await _locationService.GetLastCityOrDefaultAsync(result.List);
                    Cities = result.List;
                }
            }
        }

        protected virtual async Task RefreshMarkersAsync(CancellationToken cancellationToken = default)
        {
            var result = await _contentService.GetAllAsync<TMarker>(_contentPath, parameters: new List<(string Name, object Value)> { ("withAll", true) }, cancellationToken: cancellationToken);
            // Markers are replaced on every refresh, with no IsModified check. ToDictionary throws
            // if two items share an Id, and that exception reaches RefreshAsync's handler.
            Markers = result.List.ToDictionary(x => x.Id);
        }
    }
}
