/*
 * Generic paged list of content items. RefreshAsync loads page 1, replaces Items, and records the
 * page number and the total count from the response. LoadMoreAsync requests the next page and
 * appends it, and stops once Items holds the total. Both share the _isBusy flag, so a call made
 * during another returns without doing anything. GetItems is the virtual fetch that subclasses
 * override to add query parameters.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class ItemListViewModel<TItem> : BaseViewModel
    {
        #region Fields

        protected readonly string _contentPath;
        protected readonly string _orderBy;
        protected readonly int    _pageCount;

        protected int _isBusy;
        protected int _currentPage;
        /// <summary>
        /// The total is set only by RefreshAsync, and LoadMoreAsync compares the loaded count
        /// against it.
        /// </summary>
        protected long _total;

        #region Bindable fields

        protected List<Content<TItem>> _items;

        #endregion

        #endregion

        #region Bindable properties

        public List<Content<TItem>> Items
        {
            set => this.RaiseAndSetIfChanged(ref _items, value);
            get => _items;
        }

        #endregion

        #region Constructors

        public ItemListViewModel(string contentPath, string orderBy, int pageCount)
        {
            _contentPath = contentPath;
            _orderBy     = orderBy;
            _pageCount   = pageCount;
        }

        #endregion

        #region Methods

        public async Task RefreshAsync(CancellationToken cancellationToken = default)
        {
            // IsRefreshing is raised before the busy check and dropped again if the flag is taken,
            // so a rejected call leaves it false.
            IsRefreshing = true;
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                IsRefreshing = false;
                return;
            }

            try
            {
                var response = await GetItems(1, cancellationToken);

                Items = response.List;

                _currentPage       = response.Page;
                _total             = response.Total;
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

        public async Task LoadMoreAsync(CancellationToken cancellationToken = default)
        {
            // With total 70 and 32 per page, pages 1 to 3 give 32+32+6 = 70 items, and later calls
            // return here.
            if (Items?.Count == _total)
            {
                return;
            }

            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            try
            {
                // Loading more pages does not toggle IsRefreshing; only the busy flag guards it.
                var response = await GetItems(_currentPage + 1, cancellationToken);

                // A new list is built, so the reference changes and the change notification is
                // raised.
                Items = Items.Concat(response.List).ToList();

                // The page number is taken from the response rather than incremented locally.
                _currentPage = response.Page;
            }
            catch (Exception ex)
            {
                HandleThrownException(ex);
            }
            finally
            {
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        /// <summary>
        /// The base fetch sends only the path, page, page size and ordering, with no extra
        /// parameters.
        /// </summary>
        protected virtual async Task<ContentList<TItem>> GetItems(int page, CancellationToken cancellationToken = default)
        {
            return await _contentService.GetAllAsync<TItem>(_contentPath, page, _pageCount, orderBy: _orderBy, cancellationToken: cancellationToken);
        }

        #endregion
    }
}
