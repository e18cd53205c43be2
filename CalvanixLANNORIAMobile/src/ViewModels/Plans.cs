/*
 * Loads and shows tariff plans for guests and signed-in users, as list view models and single-plan
 * detail view models. Guest lists come from the content service's "tariffs" endpoint, while user
 * lists merge the user's current plan with the plans they can switch to, each fetched through the
 * account service and tagged with an activation status. Detail view models first look the plan up
 * in their InnerViewModel's Plans and fetch only what is missing. Every refresh uses a
 * per-instance Interlocked flag, so an overlapping call returns at once instead of running twice.
 * Changing a plan must reload the list before the detail, because the detail reads from that list.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class GuestPlanListViewModel : BaseViewModel, IPlanListViewModel
    {
        /// <summary>
        /// Holds 0 when idle and 1 while a refresh runs, and only Interlocked calls change it.
        /// </summary>
        private int _isBusy;
        private List<Content<Plan>> _plans;

        public List<Content<Plan>> Plans
        {
            get => _plans;
            set => this.RaiseAndSetIfChanged(ref _plans, value);
        }

        public async Task RefreshAsync(CancellationToken cancellationToken = default)
        {
            // CompareExchange stores 1 only if the field was 0 and returns the old value, so a
            // result of 1 means another refresh holds the flag. The second caller returns at once
            // without waiting and leaves IsRefreshing alone.
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            IsRefreshing = true;

            try
            {
                // Grab new data
                var contentList = await _contentService.GetAllAsync<Plan>("tariffs", parameters: new List<(string Name, object Value)> { ("activeOnly", true) }, cancellationToken: cancellationToken);

                // Notify of new data
                Plans = contentList.List;
            }
            catch (Exception exception)
            {
                // Guests get every error, including authorization failures, through the base
                // handler; nothing is rethrown.
                HandleThrownException(exception);
            }
            finally
            {
                IsRefreshing = false;
                // Releasing the flag in finally stops a thrown exception from leaving it set,
                // which would make every later refresh return without doing anything.
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }
    }

    public class UserPlanListViewModel : BaseViewModel, IPlanListViewModel, IUserViewModel
    {
        private readonly IAccountService _accountService = ServiceLocator.Instance.Get<IAccountService>();

        private int _isBusy;
        private Content<Plan> _userPlan;
        private List<Content<Plan>> _plans;

        public string Username { get; set; }

        public Content<Plan> UserPlan
        {
            get => _userPlan;
            set => this.RaiseAndSetIfChanged(ref _userPlan, value);
        }

        public List<Content<Plan>> Plans
        {
            get => _plans;
            set => this.RaiseAndSetIfChanged(ref _plans, value);
        }


        public async Task RefreshAsync(CancellationToken cancellationToken = default)
        {
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            IsRefreshing = true;

            try
            {
                // Grab new data
                Content<Plan> userPlan = null;
                ContentList<Plan> availablePlans = null;

                // The local functions write into the captured variables, so both requests run at
                // the same time under WhenAll. If either one fails, WhenAll throws and control
                // goes to the catch blocks.
                async Task LoadUserPlanAsync() => userPlan = await _accountService.GetUserPlanAsync(Username, cancellationToken);
                async Task LoadAvailablePlansAsync() => availablePlans = await _accountService.GetAvailablePlansAsync(Username, true, includeChildContent: false, cancellationToken: cancellationToken);

                await Task.WhenAll(new List<Task>
                {
                    LoadUserPlanAsync(),
                    LoadAvailablePlansAsync()
                });

                // Setting statuses here lets detail views read Activated or CanBeActivated
                // straight from the list without comparing ids.
                userPlan.Metadata.ActivationStatus = ActivationStatus.Activated;

                foreach (var plan in availablePlans.List)
                {
                    plan.Metadata.ActivationStatus = ActivationStatus.CanBeActivated;
                }

                // Notify of new data
                UserPlan = userPlan;
                // The current plan goes first, so available [A, B] with current U becomes [U, A,
                // B]. ToList then builds a new list, which gives Plans a new reference for
                // RaiseAndSetIfChanged to compare.
                availablePlans.List.Insert(0, userPlan);
                Plans = availablePlans.List.ToList();
            }
            catch (Exception exception) when (exception.IsUnauthorized())
            {
                // Rethrow auth exceptions so external code can handle them.
                throw;
            }
            catch (Exception exception)
            {
                HandleThrownException(exception);
            }
            finally
            {
                IsRefreshing = false;
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        /// <summary>
        /// Passes the stored Username with the criteria; results and exceptions go straight to the
        /// caller.
        /// </summary>
        public async Task<List<ActionResult>> ChangeCriteriaAsync(Dictionary<int, int> listCriteria, CancellationToken cancellationToken = default)
        {
            return await _accountService.ChangeCriteriaAsync(Username, listCriteria, cancellationToken);
        }
    }

    public abstract class PlanViewModel : BaseViewModel, IRefreshable, IExceptionThrownNotifier, IPlanViewModel
    {
        /// <summary>
        /// These fields are protected so each derived detail view model uses the same busy guard
        /// and backing field.
        /// </summary>
        protected int _isBusy;
        protected Content<Plan> _plan;

        public abstract IEnumerable<Content<Plan>> AllPlans { get; }

        public Content<Plan> Plan
        {
            get => _plan;
            set => this.RaiseAndSetIfChanged(ref _plan, value);
        }

        protected async Task<Content<Plan>> GetPlanByIdAsync(long planId, CancellationToken cancellationToken = default)
        {
            // Looks in the cached list first and calls the "tariffs" endpoint only when the cached
            // entry does not count as complete. The fetched data is then merged in through
            // CompleteWith.
            var plan = AllPlans?.FirstOrDefault(x => x.Id == planId);

            return plan.IsComplete() ? plan : plan.CompleteWith(await _contentService.GetByIdAsync<Plan>("tariffs", planId, cancellationToken: cancellationToken));
        }

        public override void HandleThrownException(Exception exception, Dictionary<HttpStatusCode, string> exceptionMessagesByStatusCode = null)
        {
            // The NotFound message is used only when the caller passes no dictionary. A dictionary
            // the caller passes replaces it rather than being merged with it.
            base.HandleThrownException(exception, exceptionMessagesByStatusCode ?? new Dictionary<HttpStatusCode, string>
            {
                {HttpStatusCode.NotFound, "Здесь должно было быть описание тарифа, но мы его не нашли"}
            });
        }
    }

    public class GuestPlanViewModel : PlanViewModel, IPlanViewModel
    {
        public GuestPlanListViewModel InnerViewModel { get; set; }

        /// <summary>
        /// Returns null when no list view model is attached, and in that case the lookup finds no
        /// cached plan.
        /// </summary>
        public override IEnumerable<Content<Plan>> AllPlans => InnerViewModel?.Plans;

        public async Task RefreshAsync(long planId, CancellationToken cancellationToken = default)
        {
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            IsRefreshing = true;

            try
            {
                // Grab new data
                Plan = await GetPlanByIdAsync(planId, cancellationToken);
            }
            catch (Exception exception)
            {
                HandleThrownException(exception);
            }
            finally
            {
                IsRefreshing = false;
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        /// <summary>
        /// Resolved once from the service locator when the instance is built.
        /// </summary>
        public ILinkService LinkService { get; } = ServiceLocator.Instance.Get<ILinkService>();
    }

    public class UserPlanViewModel : PlanViewModel, IPlanViewModel, IUserViewModel
    {
        private readonly IAccountService _accountService = ServiceLocator.Instance.Get<IAccountService>();

        public string Username { get; set; }

        public UserPlanListViewModel InnerViewModel { get; set; }

        public override IEnumerable<Content<Plan>> AllPlans => InnerViewModel?.Plans;

        public async Task RefreshAsync(long planId, CancellationToken cancellationToken = default)
        {
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            IsRefreshing = true;

            try
            {
                // Grab new data
                // The default tariff (planId 0) does not have metadata, nor is it included in the UserPlan or AvailablePlans collection
                var plan = AllPlans?.FirstOrDefault(x => x.Id == planId);
                var userPlan = InnerViewModel?.UserPlan;

                // A plan that is missing from the list, or a missing current user plan, sends the
                // request straight to the account service. The early return still runs finally, so
                // the busy flag is released.
                if (plan == null || userPlan == null)
                {
                    Plan = await _accountService.GetPlanByIdAsync(Username, planId, cancellationToken);

                    return;
                }

                // Load in all metadata if not doing so already
                if (plan.Id != 0 && plan.Metadata.Features.AreMissing())
                {
                    plan = plan.CompleteWith(await _contentService.GetByIdAsync<Plan>("tariffs", planId, cancellationToken: cancellationToken));
                }

                if (plan.Metadata.ActivationStatus == null)
                {
                    // A status set earlier by the list refresh is kept. Otherwise the plan is
                    // compared by ExternalId: with both equal to 5 it becomes Activated, and with
                    // any other value it becomes CanBeActivated.
                    plan.Metadata.ActivationStatus = plan.ExternalId == userPlan.ExternalId ? ActivationStatus.Activated : ActivationStatus.CanBeActivated;
                }

                // Notify of new data
                Plan = plan;
            }
            catch (Exception exception) when (exception.IsUnauthorized())
            {
                // Rethrow auth exceptions so external code can handle them.
                throw;
            }
            catch (Exception exception)
            {
                // Authorization errors are rethrown by the filter above, so this handler only sees
                // the other errors.
                HandleThrownException(exception);
            }
            finally
            {
                IsRefreshing = false;
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        /// <summary>
        /// There is no try block, so a failure in ChangePlanAsync reaches the caller and nothing is
        /// updated.
        /// </summary>
        public async Task ChangeAsync(long externalId, CancellationToken cancellationToken = default)
        {
            await _accountService.ChangePlanAsync(Username, externalId, cancellationToken);
            

            // If we don't have a list view model, it means we've arrived at the current one from the search, so the user can't "back out" of it.
            // Update the status.
            if (InnerViewModel == null)
            {
                // With no list to reload, only the local status is changed. Other plans shown
                // elsewhere keep their old statuses.
                Plan.Metadata.ActivationStatus = ActivationStatus.Activated;

                return;
            }

            // Update the current user tariff as well as the top level tariff, then this plan from
            // the reloaded list
            await InnerViewModel.RefreshAsync(cancellationToken);
            // Runs after the list reload so AllPlans and UserPlan already reflect the new plan. If
            // a detail refresh is already running, the busy guard makes this call return without
            // reloading.
            await RefreshAsync(Plan.Id, cancellationToken);
        }

        /// <summary>
        /// Does the same as the list view model's criteria change, using this view model's own
        /// Username.
        /// </summary>
        public async Task<List<ActionResult>> ChangeCriteriaAsync(Dictionary<int, int> listCriteria, CancellationToken cancellationToken = default)
        {
            return await _accountService.ChangeCriteriaAsync(Username, listCriteria, cancellationToken);
        }
    }
}
