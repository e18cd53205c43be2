/*
 * Shows a single content item by id. It first looks the item up in the loaded Items of
 * InnerViewModel, and calls the content service when the item is missing or not complete. A
 * private busy flag lets only one load run at a time. Exceptions go to HandleThrownException
 * together with the optional status-code-to-message map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class ItemViewModel<TItem> : BaseViewModel
    {
        #region Fields

        private readonly string _contentPath;

        /// <summary>
        /// Optional map from HTTP status to user message; it is null when the constructor gets
        /// none.
        /// </summary>
        private Dictionary<HttpStatusCode, string> _exceptionMessagesByStatusCode;

        private int _isBusy;

        #region Bindable fields

        protected Content<TItem> _item;

        #endregion

        #endregion

        #region Bindable properties

        /// <summary>
        /// When set, its already loaded items are reused, so opening an item from a list can skip a
        /// request.
        /// </summary>
        public ItemListViewModel<TItem> InnerViewModel { get; set; }

        public Content<TItem> Item
        {
            get => _item;
            set => this.RaiseAndSetIfChanged(ref _item, value);
        }

        #endregion

        #region Constructors

        public ItemViewModel(string contentPath, Dictionary<HttpStatusCode, string> exceptionMessagesByStatusCode = null)
        {
            _contentPath                    = contentPath;
            _exceptionMessagesByStatusCode = exceptionMessagesByStatusCode;
        }

        #endregion

        #region Methods

        public async Task RefreshItemAsync(long itemId, CancellationToken cancellationToken = default)
        {
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            IsRefreshing = true;

            try
            {
                // This is null when there is no inner view model, no loaded items, or no item with
                // this id.
                var item = InnerViewModel?.Items?.FirstOrDefault(x => x.Id == itemId);

                // IsComplete is an extension method, so it is called here even when item is null.
                if (!item.IsComplete())
                {
                    var fullVersion = await _contentService.GetByIdAsync<TItem>(_contentPath, itemId);

                    if (item == null)
                    {
                        item = fullVersion;
                    }
                    else
                    {
                        // Only Description is copied, into the instance the list holds, so the
                        // list item is filled in place and its other fields stay as the list
                        // loaded them.
                        item.Description = fullVersion.Description;
                    }
                }

                // Assigned whether or not a fetch happened.
                Item = item;
            }
            catch (System.Exception ex)
            {
                HandleThrownException(ex, _exceptionMessagesByStatusCode);
            }
            finally
            {
                IsRefreshing = false;
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        #endregion
    }
}
