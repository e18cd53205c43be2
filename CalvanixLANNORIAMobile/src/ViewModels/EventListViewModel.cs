/*
 * Pages through items at the "events" path, 32 per page, ordered by "startDate", and narrows the
 * results by Date. GetItems is overridden to add query parameters built from Date. While Date is
 * unset, only events that end today or later are requested. Once a day is chosen, only events
 * running on that day are requested.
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
    public class EventListViewModel : ItemListViewModel<Event>
    {
        #region Fields

        /// <summary>
        /// default(DateTime) stands for "no day chosen" and switches the filter to events from
        /// today onward.
        /// </summary>
        private DateTime _date;

        #endregion

        #region Bindable properties

        public DateTime Date
        {
            get => _date;
            set => this.RaiseAndSetIfChanged(ref _date, value);
        }

        #endregion

        #region Constructors

        public EventListViewModel()
            : base("events", "startDate", 32)
        { }

        #endregion

        #region Methods

        protected override async Task<ContentList<Event>> GetItems(int page, CancellationToken cancellationToken = default)
        {
            // Same request as the base fetch, plus the date filter; the path here equals the one
            // given to the base constructor.
            return await _contentService.GetAllAsync<Event>("events", page, _pageCount, orderBy: _orderBy, parameters: GetParameters(), cancellationToken: cancellationToken);
        }

        private List<(string, object)> GetParameters()
        {
            var dateString = Date.ToString("yyyy-MM-dd");
            var dateDefaultString = default(DateTime).ToString("yyyy-MM-dd");

            // The dates are compared as formatted day strings, so any time of day on the default
            // date still counts as unset.
            if(dateString == dateDefaultString)
            {
                return new()
                {
                    ("endDate.ge"  , DateTime.Today.ToString("yyyy-MM-dd"))
                };
            }
            else
            {
                // For a chosen day D this sends startDate.le=D and endDate.ge=D, which selects
                // events that started by D and have not ended before D.
                return new()
                {
                    ("startDate.le", dateString),
                    ("endDate.ge"  , dateString),
                };
            }
        }

        #endregion
    }
}
