/*
 * Loads the detailed bill of one month for a given number. It offers the last six months to pick
 * from and lets only one load run at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    /// <summary>
    /// The detailed bill of a month by category; the services screen shares it for the chosen
    /// category.
    /// </summary>
    public class DetailsBillCategoriesViewModel : BaseViewModel
    {
        /// <summary>
        /// How many months, the current one included, can be chosen.
        /// </summary>
        private const int PeriodCount = 6;

        private readonly IAccountService _accountService = ServiceLocator.Instance.Get<IAccountService>();
        /// <summary>
        /// Holds 0 or 1; it is an int rather than a bool so Interlocked can switch it atomically.
        /// </summary>
        private int _isBusy;
        private List<DateTime> _periods;
        private DateTime _currentPeriod;
        private DetailsBillData _detailsBillData;

        public string Username { get; set; }

        public int CurrentCategoryId { get; set; }

        public List<DateTime> Periods
        {
            get => _periods;
            set => RaiseAndSetIfChanged(ref _periods, value);
        }

        public DateTime CurrentPeriod
        {
            get => _currentPeriod;
            set => RaiseAndSetIfChanged(ref _currentPeriod, value);
        }

        public DetailsBillData DetailsBillData
        {
            get => _detailsBillData;
            set => RaiseAndSetIfChanged(ref _detailsBillData, value);
        }

        /// <summary>
        /// The first days of the last months, newest first; the current month is chosen.
        /// </summary>
        public void SetPeriods()
        {
            // Day one of the current month, at midnight.
            var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // With PeriodCount 6 and a current month of February, the list is February, January,
            // December, November, October, September; AddMonths rolls the year back.
            Periods = Enumerable.Range(0, PeriodCount).Select(x => month.AddMonths(-x)).ToList();
            CurrentPeriod = month;
        }

        public async Task RefreshAsync(CancellationToken cancellationToken = default)
        {
            // If a load is already running, this call returns at once instead of queuing, and the
            // running load keeps the period it started with.
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            IsRefreshing = true;
            try
            {
                // The month key is year-month in the invariant culture; before SetPeriods runs,
                // CurrentPeriod is DateTime's default and formats as "0001-01".
                DetailsBillData = await _accountService.GetDetailBillDataAsync(Username,
                    CurrentPeriod.ToString("yyyy-MM", CultureInfo.InvariantCulture), cancellationToken);
            }
            catch (Exception exception)
            {
                HandleThrownException(exception);
            }
            finally
            {
                IsRefreshing = false;
                // The flag is reset in finally, so a failed or cancelled load still allows the
                // next one.
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }
    }
}
