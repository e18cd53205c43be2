/*
 * Shows a user's plan and the full plan list on two swipeable tabs and lets the user open a plan,
 * visit its site link or submit changed plan criteria. OnCreate takes the username from the
 * arguments and starts the view model refresh. OnCreateView builds the pager whose two tab
 * factories bind the view model's UserPlan and Plans to views. Every subscription goes into the
 * shared Subscriptions list, so that list must exist before the adapter asks for tab views.
 * Criteria changes run behind a progress dialog, report the outcome in a dialog and refresh again
 * on OK.
 */
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.CardView.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class UserPlanListFragment : RoutableFragment<UserPlanListViewModel>
    {
        /// <summary>
        /// Log tag passed to LogHelper.E when a criteria change fails unexpectedly.
        /// </summary>
        private static readonly string TAG = "UserPlanListFragment";

        /// <summary>
        /// Assigned in OnCreateView; the change-plan handler reads it with a null check in case the
        /// view was never built.
        /// </summary>
        private ViewPager _tabsViewPager;

        /// <summary>
        /// Assigned only when the user-plan tab view is created, and read later by the
        /// criteria-change flow.
        /// </summary>
        protected PlanView _planView;

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The caller must put "username" in Arguments; a missing key gives the view model a
            // null username.
            ViewModel.Username = Arguments.GetString("username");

            // OnCreate is async void, so creation is not held up by the refresh, and RefreshAsync
            // handles its own failures.
            await RefreshAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.layout_fragment_user_plan_list, container, false);

            SetSupportActionBar(view);

            _tabsViewPager = view.FindViewById<ViewPager>(Resource.Id.tabsViewPager);
            var progressBar = view.FindViewById<HorizontalProgressBar>(Resource.Id.progressBar);
            var exceptionView = view.FindViewById<RecoverableExceptionView>(Resource.Id.exceptionView)
                .WithAsyncRetryAction(RefreshAsync);

            // This list is created before the adapter is set because both tab factories add their
            // subscriptions to it.
            Subscriptions = new List<IDisposable>
            {
                ViewModel.SubscribeOnRefresh(progressBar),
                ViewModel.SubscribeOnExceptionThrown(exceptionView),
            };

            // Tab order fixes the pager indexes: 0 is the user's plan, 1 is all plans, which
            // ChangePlanButton_Click relies on.
            _tabsViewPager.Adapter = new TabsAdapter(view.Context,
                                                     new Tab
                                                     {
                                                         Title = Resource.String.userPlan,
                                                         CreateView = OnCreateUserPlanView,
                                                     },
                                                     new Tab
                                                     {
                                                         Title = Resource.String.all_plans,
                                                         CreateView = OnCreateAllPlansView,
                                                     });

            view.FindViewById<TabLayout>(Resource.Id.tabsLayout)
                .SetupWithViewPager(_tabsViewPager);

            return view;
        }

        public View OnCreateUserPlanView(LayoutInflater inflater, ViewGroup container)
        {
            View view = inflater.Inflate(Resource.Layout.layout_fragment_user_plan_list_tab, container, false);

            CardView planCardView = view.FindViewById<CardView>(Resource.Id.planCardView);
            _planView = view.FindViewById<PlanView>(Resource.Id.planView);

            _planView.SiteUrlTextView.Click += SiteUrl_Click;
            _planView.Button.Click += ChangePlanButton_Click;
            _planView.ChangeCriteriaButton.Click += CriteriaButton_Click;

            IDisposable subscription = ViewModel.WhenAnyValue(x => x.UserPlan)
                .Subscribe(userPlan =>
                {
                    _planView.Set(userPlan);
                    // The card copies the plan view's visibility after Set, so hiding the plan
                    // view also hides its card.
                    planCardView.Visibility = _planView.Visibility;
                });

            Subscriptions.Add(subscription);

            return view;
        }

        public View OnCreateAllPlansView(LayoutInflater inflater, ViewGroup container)
        {
            var planListView = new PlanListView(Context);

            IDisposable subscription = ViewModel.WhenAnyValue(x => x.Plans)
                .Subscribe(plans =>
                {
                    planListView.Set(plans, ViewModel.UserPlan);

                    // The null check shows Set may leave no adapter, so the click handler is
                    // attached only when an adapter exists.
                    if (planListView.Adapter != null)
                    {
                        planListView.Adapter.ItemClick += Adapter_ItemClick;
                    }
                });

            Subscriptions.Add(subscription);

            return planListView;
        }

        private async Task RefreshAsync()
        {
            try
            {
                // Any failure, cancellation included, falls to the catch and restarts the activity
                // at a fixed route.
                await ViewModel.RefreshAsync(CancellationToken);
            }
            catch
            {
                Router.RestartActivity("volnaapp://content/tariffs/0000");
            }
        }

        private void Adapter_ItemClick(object sender, EventArgs<long> e)
        {
            // Opens the plan detail screen with the clicked plan's id and a view model wrapping
            // this one as InnerViewModel.
            Router.Add(new UserPlanFragment
            {
                Arguments = new BundleBuilder()
                                .PutLong("id", e.Value),
                ViewModel = new UserPlanViewModel
                {
                    InnerViewModel = ViewModel
                }
            });
        }

        private void SiteUrl_Click(object sender, EventArgs e)
        {
            // Throws if UserPlan or its Metadata is null when the link is tapped.
            Open(ViewModel.UserPlan.Metadata.SiteUrl);
        }

        private void ChangePlanButton_Click(object sender, EventArgs e)
        {
            ClickEventHandler.Run(() =>
            {
                // Switches to index 1, the all-plans tab, with a smooth scroll.
                _tabsViewPager?.SetCurrentItem(1, true);
            });
        }

        protected void CriteriaButton_Click(object sender, EventArgs eventArgs)
        {
            // The confirmation dialog and the request happen only for an activated plan; otherwise
            // the tap does nothing.
            if (ViewModel.UserPlan.Metadata.ActivationStatus == ActivationStatus.Activated)
            {
                DialogBuilder.ShowDialogOneButtonsWithCancel(Activity.GetString(Resource.String.caution),
                    Activity.GetString(Resource.String.planChangeMessage),
                    Activity.GetString(Resource.String.apply),
                    (s, e) => ClickEventHandler.Run(async () =>
                    {
                        // The selections are read when Apply is pressed, not when the dialog first
                        // opens.
                        await ChangeCriteriaAsync(_planView.GetSelectedValuesIgnoreInitialSet());
                    }, true), true);
            }
        }

        private async Task ChangeCriteriaAsync(Dictionary<int, int> listCriteria)
        {
            var progressDialog = AndroidUtilities.ShowProgressDialog();

            try
            {
                IEnumerable<ActionResult> results = await ViewModel.ChangeCriteriaAsync(listCriteria);

                // A result with any non-zero code means failure. Codes [0, 5] select the code-5
                // result and show its message as a caution. An empty sequence gives null and
                // counts as success.
                ActionResult actionResult = results.FirstOrDefault(x => x.ResultCode != 0);

                if (actionResult is null)
                {
                    // Disabled and relabelled so the same request cannot be sent twice while it is
                    // pending.
                    _planView.ChangeCriteriaButton.Enabled = false;
                    _planView.ChangeCriteriaButton.SetText(Resource.String.inSending);

                    DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.message),
                           results.FirstOrDefault(x => x.ResultCode == 0)?.ResultMessage ?? Activity.GetString(Resource.String.planChangeSent),
                           Activity.GetString(Resource.String.ok),
                           async (sender, args) => await RefreshAsync());
                }
                else
                {
                    DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.caution),
                        actionResult.ResultMessage,
                        Activity.GetString(Resource.String.ok),
                        async (sender, args) => await RefreshAsync());
                }
            }
            catch (Exception e) when (e.IsUnauthorized())
            {
                // Restarts the activity at a route built from the current plan's Id.
                Router.RestartActivity(string.Format("volnaapp://content/tariff/{0}", ViewModel.UserPlan.Id));
            }
            catch (ApiException e) when (e.IsForbiddenForUser())
            {
                // Forbidden responses hand over to the main user instead of showing an error.
                SwitchToMainUser();
            }
            catch (ApiException e)
            {
                // The reason can be null when the error body has no Failure content.
                DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.caution),
                    e.GetDeserializedContentOrDefault<Failure>()?.Reason,
                    Activity.GetString(Resource.String.ok),
                    async (sender, args) => await RefreshAsync());
            }
            catch (Exception e)
            {
                // Catches everything not handled above, logs the stack trace and shows a caution
                // dialog with no message and no refresh.
                LogHelper.E(TAG, e.StackTrace);

                DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.caution),
                    null,
                    Activity.GetString(Resource.String.ok),
                    null);
            }
            finally
            {
                // Runs on every path, so the progress dialog never stays on screen.
                progressDialog.Dismiss();
            }
        }
    }
}
