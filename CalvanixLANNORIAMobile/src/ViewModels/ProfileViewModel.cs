/*
 * Backs the profile screen: current city and city list, profile banners, the user, linked accounts
 * and promotion buttons, plus actions that change balance conversion, tariff plan and service
 * state for Username. RefreshAsync starts five loaders at once and waits for all of them together.
 * Unauthorized errors are rethrown to the caller, and other errors go to HandleThrownException.
 * The CurrentCity, User and Accounts setters also write to Settings, and the user and account
 * fields start from those stored values. Cities, banners and promotion buttons are replaced only
 * when IsModified reports a change.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using City = Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService.City;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        #region dependencies

        /// <summary>
        /// Both services are resolved from the service locator when the instance is created.
        /// </summary>
        private readonly IAccountService _accountService = ServiceLocator.Instance.Get<IAccountService>();
        private readonly IAuthorizationService _authorizationService = ServiceLocator.Instance.Get<IAuthorizationService>();

        #endregion

        //refresh
        private int _isBusy;

        //display
        private Content<City> _currentCity;
        private List<Content<City>> _cities;
        private List<Content<Banner>> _banners;
        /// <summary>
        /// Starting from the stored values lets the screen show data before the first refresh
        /// completes.
        /// </summary>
        private User _user = Settings.CurrentUser;
        private List<Account> _accounts = Settings.Accounts;
        private List<Content<PromoteButton>> _promoteButtons;

        /// <summary>
        /// Used as the account key by the profile, promote-button, balance, tariff and service
        /// calls; this class never sets it.
        /// </summary>
        public string Username { get; set; }

        public Content<City> CurrentCity
        {
            get => _currentCity;
            set
            {
                // Only the title is stored, and a null city stores null. This write happens before
                // the change check, so it runs even when the value is unchanged.
                Settings.City = value?.Title;
                this.RaiseAndSetIfChanged(ref _currentCity, value);
            }
        }

        public List<Content<City>> Cities
        {
            get => _cities;
            set => this.RaiseAndSetIfChanged(ref _cities, value);
        }

        public List<Content<Banner>> Banners
        {
            get => _banners;
            set => this.RaiseAndSetIfChanged(ref _banners, value);
        }

        public User User
        {
            get => _user;
            set
            {
                Settings.CurrentUser = value;
                this.RaiseAndSetIfChanged(ref _user, value);
            }
        }

        public List<Account> Accounts
        {
            get => _accounts;
            set
            {
                Settings.Accounts = value;
                this.RaiseAndSetIfChanged(ref _accounts, value);
            }
        }

        public List<Content<PromoteButton>> PromoteButtons
        {
            get => _promoteButtons;
            set => this.RaiseAndSetIfChanged(ref _promoteButtons, value);
        }

        public async Task RefreshAsync(CancellationToken cancellationToken = default)
        {
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }
            IsRefreshing = true;

            // Each loader starts when it is added to the list, so all five requests are already
            // running before the await.
            var tasks = new List<Task>
            {
                RefreshCitiesAsync(cancellationToken),
                RefreshBannersAsync(cancellationToken),
                RefreshUserAsync(cancellationToken),
                RefreshAccountsAsync(cancellationToken),
                RefreshPromoteButtonsAsync(cancellationToken)
            };

            try
            {
                // When several tasks fail, awaiting WhenAll rethrows only the first inner
                // exception, so only that one is classified below.
                await Task.WhenAll(tasks);
            }
            catch (Exception e) when (e.IsUnauthorized())
            {
                // Unauthorized failures skip the generic handler and reach the caller, and finally
                // still clears the busy flag.
                throw;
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

        private async Task RefreshCitiesAsync(CancellationToken cancellationToken = default)
        {
            ContentList<City> result = null;
            try
            {
                result = await _contentService.GetAllAsync<City>(
                    "cities", orderBy: "title",
                    cancellationToken: cancellationToken);
            }
            finally
            {
                // result stays null when GetAllAsync throws, so a failed request leaves Cities
                // untouched while the exception still reaches WhenAll.
                if (result != null && this.IsModified(Cities, result.List, result.StatusCode))
                {
                    Cities = result.List;
                    // The current city is chosen again only when the list changed, by the location
                    // service picking from the new list.
                    CurrentCity = await _locationService.GetLastCityOrDefaultAsync(Cities);
                }
            }
        }

        private async Task RefreshBannersAsync(CancellationToken cancellationToken = default)
        {
            var result = await _contentService.GetAllAsync<Banner>("profileBanners", orderBy: "priority",
                cancellationToken: cancellationToken);
            // With no try/finally here, a failure propagates directly; Banners is replaced only
            // when IsModified reports a change.
            if (this.IsModified(Banners, result.List, result.StatusCode))
            {
                Banners = result.List;
            }
        }

        private async Task RefreshUserAsync(CancellationToken cancellationToken = default)
        {
            // The three flags and the field list are passed through unchanged to GetProfileAsync.
            // Only the subscriber info in the returned metadata becomes the User, which the setter
            // then stores.
            User = User.CreateFrom((await _accountService.GetProfileAsync(Username, true, true, false,
                "subscriber,discounts,dSettingsMobile,conversions,criteria", cancellationToken)).Metadata.SubscriberInfo);
        }

        private async Task RefreshAccountsAsync(CancellationToken cancellationToken = default)
        {
            // Uses the username from the stored authorization rather than Username, and passes
            // null when no authorization is stored.
            var accountBundle = await _authorizationService.GetListBundle(Settings.Authorization?.Username, cancellationToken);
            Accounts = AccountBundle.CreateFullAccountList(accountBundle);
            Settings.Accounts = Accounts;
        }

        private async Task RefreshPromoteButtonsAsync(CancellationToken cancellationToken = default)
        {
            ContentList<PromoteButton> result = null;
            try
            {
                result = await _accountService.GetPromoteButtonsAsync(Username, cancellationToken);
            }
            finally
            {
                // Same guard as for cities: a thrown request leaves PromoteButtons as it was.
                if (result != null && this.IsModified(PromoteButtons, result.List, result.StatusCode))
                {
                    PromoteButtons = result.List;
                }
            }
        }

        /// <summary>
        /// Mode 1 changes the minutes balance and mode 2 the traffic balance, both by value; any
        /// other mode does nothing. Every exception reaches the caller, and errors other than
        /// unauthorized ones and ApiException are also passed to HandleThrownException first.
        /// </summary>
        public async Task ChangeBalanceConvertAsync(int mode, int value, CancellationToken cancellationToken = default)
        {
            try
            {
                switch (mode)
                {
                    case 1:
                        await _accountService.ChangeResourceBalanceMinutesAsync(Username, value, cancellationToken);
                        return;
                    case 2:
                        await _accountService.ChangeResourceBalanceTrafficAsync(Username, value, cancellationToken);
                        return;
                }
            }
            catch (Exception e) when (e.IsUnauthorized())
            {
                throw;
            }
            catch (ApiException)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleThrownException(e);
                throw;
            }
        }

        /// <summary>
        /// No handling here; errors from the plan change reach the caller as is.
        /// </summary>
        public async Task TariffChangeAsync(long externalId, CancellationToken cancellationToken = default)
        {
            await _accountService.ChangePlanAsync(Username, externalId, cancellationToken);
        }

        /// <summary>
        /// state is passed straight through as the requested on or off value, and errors reach the
        /// caller unchanged.
        /// </summary>
        public async Task SetServiceAsync(long externalId, bool state, CancellationToken cancellationToken = default)
        {
            await _accountService.ToggleServiceAsync(Username, externalId, state, cancellationToken);
        }
    }
}
