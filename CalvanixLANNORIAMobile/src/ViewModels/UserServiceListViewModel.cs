/*
 * Loads the services a user has switched on and the services the user could switch on, marks each
 * one's activation state, and merges them into a category list for display. RefreshAsync starts
 * both account-service requests at once and waits for both. It then replaces each available
 * service with the user's own copy of the same service, so active services keep their Activated
 * status. ToggleAsync switches a service on the server and then reruns the same refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class UserServiceListViewModel : BaseViewModel, IServiceListViewModel, IUserViewModel
    {
        #region Fields

        /// <summary>
        /// Resolved once from the service locator when the view model is created.
        /// </summary>
        private readonly IAccountService _accountService = ServiceLocator.Instance.Get<IAccountService>();
        /// <summary>
        /// Busy flag kept as an int so Interlocked can change it: 0 means idle, 1 means a refresh
        /// is running.
        /// </summary>
        private int _isBusy;
        private List<Content<Service>> _userServices;
        private List<Category<Service>> _allServicesByCategory;

        #endregion

        #region Properties

        public string Username { get; set; }

        /// <summary>
        /// Flattens the categories back into one sequence. It is null until the first refresh has
        /// set AllServicesByCategory.
        /// </summary>
        public IEnumerable<Content<Service>> AllServices => AllServicesByCategory?.SelectMany(x => x);

        public List<Content<Service>> UserServices
        {
            get => _userServices;
            set => this.RaiseAndSetIfChanged(ref _userServices, value);
        }

        public List<Category<Service>> AllServicesByCategory
        {
            get => _allServicesByCategory;
            set => this.RaiseAndSetIfChanged(ref _allServicesByCategory, value);
        }

        #endregion

        #region Methods

        public async Task RefreshAsync(CancellationToken cancellationToken = default)
        {
            // A call made while a refresh is running returns at once without waiting for it, so
            // its task can finish before any new data arrives.
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            IsRefreshing = true;
            try
            {
                ContentList<Service> availableServices = null;

                // Captured so the active-services continuation sets UserServices on the caller's
                // context, which is the UI thread when the call comes from it.
                var mainThreadScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                // If either request fails, t.Result throws inside its continuation, and WhenAll
                // then throws into the catch blocks below.
                await Task.WhenAll(new List<Task>()
                {
                    _accountService
                        .GetActiveServicesAsync(
                            Username,
                            true,
                            false,
                            "tariffAvailability,features",
                            cancellationToken)
                        .ContinueWith(t =>
                        {
                            // These items come from the active-services request, so each one is
                            // marked Activated.
                            foreach (var item in t.Result.List)
                            {
                                item.Metadata.ActivationStatus = ActivationStatus.Activated;
                            }
                            UserServices = t.Result.List;
                        }, mainThreadScheduler),
                    _accountService
                        .GetAvailableServicesAsync(
                            Username,
                            true,
                            false,
                            "tariffAvailability,features",
                            cancellationToken)
                        .ContinueWith(t =>
                        {
                            return availableServices = t.Result;
                        })
                });

                // Both continuations have finished here, so availableServices and UserServices are
                // both set.
                foreach (var item in availableServices.List)
                {
                    item.Metadata.SyncActivationStatus();
                }

                // && binds tighter than ||, so a match needs an equal nonzero Id or an equal
                // nonzero ExternalId. For example, available Id 5 and user Id 5 gives the user's
                // Activated copy, while two zero Ids never match.
                AllServicesByCategory = availableServices.List.Select(x =>
                    UserServices.FirstOrDefault(y =>
                        y.Id != 0 && y.Id == x.Id ||
                        y.ExternalId != 0 && y.ExternalId == x.ExternalId) ?? x).ToCategoryList();
            }
            catch (Exception ex) when (ex.IsUnauthorized())
            {
                // Unauthorized errors go back to the caller. Every other error is handled and
                // swallowed.
                throw;
            }
            catch (Exception ex)
            {
                HandleThrownException(ex);
            }
            finally
            {
                // Runs even when the exception is rethrown, so the next refresh is not blocked.
                IsRefreshing = false;
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        public async Task ToggleAsync(long externalId, bool state, CancellationToken cancellationToken = default)
        {
            // If a refresh is already running, the RefreshAsync below returns at once, and the
            // toggle shows only after a later refresh.
            await _accountService.ToggleServiceAsync(Username, externalId, state, cancellationToken);
            await RefreshAsync(cancellationToken);
        }

        #endregion
    }
}
