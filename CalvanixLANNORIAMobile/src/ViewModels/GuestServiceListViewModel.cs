/*
 * Loads all items from the content service's "services" collection, calls SyncActivationStatus on
 * each item's metadata, and then publishes them grouped by category for binding. A busy flag set
 * with Interlocked makes a refresh that starts while another is running return at once.
 * IsRefreshing stays true for the duration of the load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class GuestServiceListViewModel : BaseViewModel, IServiceListViewModel
    {
        //refresh
        private int _isBusy;

        //display
        private List<Category<Service>> _allServicesByCategory;

        public List<Category<Service>> AllServicesByCategory
        {
            get => _allServicesByCategory;
            set => this.RaiseAndSetIfChanged(ref _allServicesByCategory, value);
        }

        /// <summary>
        /// Flattens the categories back into one sequence; it stays null until a refresh has
        /// assigned AllServicesByCategory.
        /// </summary>
        public IEnumerable<Content<Service>> AllServices => AllServicesByCategory?.SelectMany(x => x);

        public async Task RefreshAsync(CancellationToken cancellationToken = default)
        {
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }
            IsRefreshing = true;

            try
            {
                var services = await _contentService.GetAllAsync<Service>("services", excludeMetadata: "features",
                    cancellationToken: cancellationToken);

                foreach (var service in services.List)
                {
                    // Runs before grouping, so the grouped lists hold items whose status has
                    // already been synced.
                    service.Metadata.SyncActivationStatus();
                }

                AllServicesByCategory = services.List.ToCategoryList();
            }
            catch (Exception e)
            {
                HandleThrownException(e);
            }
            finally
            {
                IsRefreshing = false;
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }
    }
}
