/*
 * Lists the stored accounts, lets the user add one, switch to one, or open one for editing.
 * OnCreate starts a refresh, and each new Accounts value from the view model refills the list and
 * hooks its adapter's click events. While started, the fragment also listens for back stack
 * changes and refreshes again when it becomes the top fragment. This reloads the list after the
 * account or authorization screens it opens are closed.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.ViewModels;
using ReactiveUI;
using System.Collections.Generic;
using System;
using System.Reactive.Disposables;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Task = System.Threading.Tasks.Task;
using Calvanix.LANNORIA.Mobile.Models;
using System.Threading.Tasks;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class AccountListFragment : RoutableFragment<AccountViewModel>
    {
        private static readonly string TAG = nameof(AccountListFragment);

        private LinearLayout _addAccountButton;

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The refresh loads accounts for this username; it is null when no authorization is
            // stored.
            ViewModel.MainUsername = Settings.Authorization?.Username;

            await RefreshAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_account_list, container, false);

            SetSupportActionBar(view, Resource.String.profile_exits);

            var progressBar = view.FindViewById<View>(Resource.Id.progressBar);
            var exceptionView = view.FindViewById<RecoverableExceptionView>(Resource.Id.exceptionView)
                .WithAsyncRetryAction(RefreshAsync);

            var accountsLayout = view.FindViewById<LinearLayout>(Resource.Id.accountLayout);
            var accountListView = view.FindViewById<AccountListView>(Resource.Id.accountList);
            _addAccountButton = view.FindViewById<LinearLayout>(Resource.Id.btnAddAccount);

            Subscriptions = new List<IDisposable>
            {
                ViewModel.WhenAnyValue(x => x.Accounts).Subscribe(accounts =>
                {
                    // Each new account list shows the layout and rebuilds the list view before the
                    // adapter's events are hooked, so the handlers go on the adapter that Set left
                    // in place.
                    accountsLayout.Visibility = ViewStates.Visible;
                    accountListView.Set(accounts, null, true);

                    if (accountListView.Adapter != null)
                    {
                        accountListView.Adapter.ItemClick += Account_Click;
                        accountListView.Adapter.AccountEditClick += AccountEdit_Click;
                    }
                }),
                ViewModel.SubscribeOnRefresh(progressBar),
                ViewModel.SubscribeOnExceptionThrown(exceptionView, () => accountsLayout.Visibility)
            };

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            _addAccountButton.Click += AddAccountButton_Click;
            // Back stack changes reach this fragment only while it is started; they are detached
            // in OnStop.
            FragmentManager.BackStackChanged += BackStackChangedEvent;
        }

        public override void OnStop()
        {
            base.OnStop();
            _addAccountButton.Click -= AddAccountButton_Click;
            FragmentManager.BackStackChanged -= BackStackChangedEvent;
        }

        private async Task RefreshAsync()
        {
            try
            {
                await ViewModel.RefreshAsync(ViewModel.MainUsername, CancellationToken);
            }
            catch
            {
                // Failures are only logged here, so the async void callers never throw.
                LogHelper.D(TAG, "RefreshAsync error");
            }
        }

        private void AddAccountButton_Click(object sender, EventArgs e)
        {
            void method()
            {
                LogHelper.D(TAG, "AddAccountButton_Click");
                // The "addAccount" flag tells the authorization screen that it is adding an
                // account.
                var bundle = new BundleBuilder()
                    .PutBool("addAccount", true);

                Router.Add<AuthorizationFragment>(bundle);
            }

            ClickEventHandler.Run(method);
        }

        private async void BackStackChangedEvent(object sender, EventArgs e)
        {
            // The check keeps a refresh from running on every back stack change while another
            // fragment is on top.
            if (Router.CheckCurrentFragment(this)) await RefreshAsync();
        }

        private void Account_Click(object sender, Helpers.EventArgs<string> e)
        {
            LogHelper.D(TAG, "Account_Click selected username = " + e.Value);
            // Switching accounts sets the new username and clears the cached user object, then
            // restarts the activity so every screen reloads for that user.
            Settings.CurrentUsername = e.Value;
            Settings.CurrentUser = null;
            Router.RestartActivity();
        }

        private void AccountEdit_Click(object sender, Helpers.EventArgs<string> e)
        {
            LogHelper.D(TAG, "AccountEdit_Click selected username = " + e.Value);
            // AccountFragment reads "account" in OnCreate as the username to edit.
            var bundle = new BundleBuilder()
                .PutString("account", e.Value);

            Router.Add<AccountFragment>(bundle);
        }
    }
}
