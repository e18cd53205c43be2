/*
 * Builds a phone-and-password sign-in screen with two modes, chosen by the "addAccount" argument.
 * In normal login it refreshes the home-screen widgets on success and restarts the activity at an
 * optional "redirectRoute". In add-account mode it asks the user to confirm linking the entered
 * number and then pops the back stack. Inputs are two-way bound to the view model, whose
 * validation messages appear as errors on the input layouts. Click handlers are attached in
 * OnStart and removed in OnStop, so OnCreateView must already have assigned the views. Each
 * network action shows a progress dialog that is dismissed in a finally block.
 */
using System;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using static Calvanix.LANNORIA.Mobile.Helpers.ServiceLocator;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Widget;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.ViewModels;
using Object = Java.Lang.Object;
using Google.Android.Material.TextField;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class AuthorizationFragment : RoutableFragment<AuthorizationViewModel>
    {
        private static readonly string TAG = nameof(AuthorizationFragment);

        /// <summary>
        /// Read once in OnCreate. When true, it hides the remember-me row and the banner, prefills
        /// "+7" and sends the login button to AddAccount instead of Login.
        /// </summary>
        private bool IsAddAccount;

        public TextInputLayout PhoneNumberInputLayout { get; set; }
        public AppCompatEditText PhoneNumberInput { get; set; }

        public TextInputLayout PasswordInputLayout { get; set; }
        public AppCompatEditText PasswordInput { get; set; }

        public SwitchCompat RememberMeSwitch { get; set; }
        public Button LoginButton { get; set; }
        public Button GetPasswordButton { get; set; }

        public TextView UserAgreementLinkView { get; set; }
        public TextView HowToJoinLinkView { get; set; }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // If the key is absent the default false applies, so the screen opens in normal login
            // mode.
            IsAddAccount = Arguments.GetBoolean("addAccount", false);

            // OnCreate is async void, so the lifecycle does not wait for this refresh.
            // OnCreateView can run before the refresh completes.
            await ViewModel.RefreshAsync(CancellationToken);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_authorization, container, false);

            SetSupportActionBar(view, Resource.String.fragment_login_title);

            PhoneNumberInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.phoneNumberInputLayout);
            PhoneNumberInput = PhoneNumberInputLayout.FindViewById<AppCompatEditText>(Resource.Id.phoneNumberInput);
            PhoneNumberInput.AddTextChangedListener(new RussianPhoneNumberFormattingTextWatcher());

            PasswordInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.passwordInputLayout);
            PasswordInput = PasswordInputLayout.FindViewById<AppCompatEditText>(Resource.Id.passwordInput);
            PasswordInput.UsePasswordInputType();
            PasswordInputLayout.EnablePasswordToggle();

            var rememberMeLayout = view.FindViewById<ViewGroup>(Resource.Id.rememberMeLayout);
            var rememberMe = IsAddAccount ? ViewStates.Gone : ViewStates.Visible;
            rememberMeLayout.Visibility = rememberMe;

            RememberMeSwitch = view.FindViewById<SwitchCompat>(Resource.Id.rememberMeSwitch);

            LoginButton = view.FindViewById<Button>(Resource.Id.loginButton);
            GetPasswordButton = view.FindViewById<Button>(Resource.Id.getPasswordButton);

            UserAgreementLinkView = view.FindViewById<TextView>(Resource.Id.userAgreementLink);
            HowToJoinLinkView = view.FindViewById<TextView>(Resource.Id.howToJoinLink);

            var banner = view.FindViewById(Resource.Id.banner);

            // Предзаполняем номер +7 в режиме добавления аккаунта
            if (IsAddAccount)
            {
                // The value is set before the Bind calls, so the initial view-model-to-view sync
                // shows "+7" in the input.
                ViewModel.PhoneNumber = "+7";
                banner.Visibility = ViewStates.Gone;
            }

            this.Bind(ViewModel, vm => vm.PhoneNumber, v => v.PhoneNumberInput.Text);
            this.Bind(ViewModel, vm => vm.Password, v => v.PasswordInput.Text);
            this.Bind(ViewModel, vm => vm.ShouldRemember, v => v.RememberMeSwitch.Checked);

            this.BindError(vm => vm.PhoneNumberValidationMessage, PhoneNumberInputLayout);
            this.BindError(vm => vm.PasswordValidationMessage, PasswordInputLayout);

            // A new list is assigned each time the view is created, replacing any earlier value of
            // Subscriptions.
            Subscriptions = new System.Collections.Generic.List<IDisposable>
            {
                ViewModel.SubscribeOnExceptionThrown(),
            };

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Each += here has a matching -= in OnStop, so repeated start/stop cycles never stack
            // duplicate handlers.
            LoginButton.Click += LoginButton_Click;
            GetPasswordButton.Click += GetPasswordButton_Click;

            UserAgreementLinkView.Click += UserAgreementLink_Click;
            HowToJoinLinkView.Click += HowToJoinLink_Click;
        }

        public override void OnStop()
        {
            base.OnStop();

            LoginButton.Click -= LoginButton_Click;
            GetPasswordButton.Click -= GetPasswordButton_Click;

            UserAgreementLinkView.Click -= UserAgreementLink_Click;
            HowToJoinLinkView.Click -= HowToJoinLink_Click;
        }

        private void HowToJoinLink_Click(object sender, System.EventArgs e)
        {
            // Double-click protection is off for this link only, so it can be opened repeatedly.
            // The other handlers use the default.
            ClickEventHandler.Run(() =>
            {
                Router.Open(ViewModel.HowToJoinLink);
            }, doubleClickProtection: false);
        }

        private void UserAgreementLink_Click(object sender, System.EventArgs e)
        {
            ClickEventHandler.Run(() =>
            {
                Router.Add<TermsOfUseFragment>();
            });
        }

        private async void GetPasswordButton_Click(object sender, System.EventArgs e)
        {
            await ClickEventHandler.RunAsync(async () =>
            {
                var progressDialog = AndroidUtilities.ShowProgressDialog();

                try
                {
                    await ViewModel.SendPasswordAsync();

                    // The count is used twice in the message. With 60, for example, the format
                    // receives both the number 60 and the word form that the quantity helper picks
                    // for 60 seconds.
                    var seconds = ViewModel.PasswordRequestTimeout;
                    var secondsFormat = Resources.GetRussianQuantityString(QuantityStringUnit.Seconds, QuantityStringCase.Accusative, seconds);

                    new DialogBuilder()
                        .SetTitle(Resource.String.send_password_title)
                        .SetMessage(Resources.GetString(Resource.String.send_password_message, seconds, secondsFormat))
                        .EnablePositiveButton()
                        .Show();
                }
                catch {}
                finally
                {
                    progressDialog.Dismiss();
                }
            });
        }

        private async void LoginButton_Click(object sender, System.EventArgs e)
        {
            await ClickEventHandler.RunAsync(async () =>
            {
                // AddAccount is synchronous and only shows a confirmation dialog. The actual
                // AddAccountAsync call runs in that dialog's "Да" handler, so this RunAsync
                // completes before any account is added.
                if (IsAddAccount)
                    AddAccount();
                else
                    await Login();
            });
        }

        private async System.Threading.Tasks.Task Login()
        {
            var progressDialog = AndroidUtilities.ShowProgressDialog();

            try
            {
                await ViewModel.LoginAsync(CancellationToken);

                // Widgets are refreshed only after LoginAsync returns without throwing, and before
                // the activity restart.
                AppWidgetSmall.UpdateWidgets(Context);
                new AppWidgetLarge().UpdateAllWidgets(Context);

                // Bundle.GetString returns null when no redirect was passed, and that null goes to
                // RestartActivity unchanged.
                var redirectRoute = Arguments.GetString("redirectRoute");
                LogHelper.D(TAG, $"redirectRoute = {redirectRoute}");

                Router.RestartActivity(redirectRoute);
            }
            catch {}
            finally { progressDialog.Dismiss(); }
        }

        private void AddAccount()
        {
            var valid = ViewModel.CheckLoginValue();
            // If the view model's check fails, no confirmation dialog is shown.
            if (valid == false)
                return;

            // The message shows the new number and the currently authorized number. If
            // Settings.Authorization is null, the second number interpolates as empty text.
            DialogBuilder.ShowDialogOneButtonsWithCancel
            (
                title: "Подтвердите привязку номера",
                message: $"Подтвердить привязку номера\n " +
                $"{ViewModel.Username.ToString(StringFormat.PlusPhone)}" +
                $"\n к номеру\n {Mobile.Helpers.Settings.Authorization?.Username.ToString(StringFormat.PlusPhone)}?",
                btn1Name: "Да",
                clickBtn1Handler: async (s, e) => await ClickEventHandler.RunAsync(async () =>
                {
                    var progressDialog = AndroidUtilities.ShowProgressDialog();

                    try
                    {
                        await ViewModel.AddAccountAsync(CancellationToken);

                        // The back stack is popped only if it has an entry, returning to the
                        // previous screen once the number has been added.
                        if (Router.SupportFragmentManager.BackStackEntryCount > 0)
                            Router.SupportFragmentManager.PopBackStack();
                    }
                    catch {}
                    finally
                    {
                        progressDialog.Dismiss();
                    }
                }),
                isBtn1Close: true,
                btn2Name: GetString(Resource.String.cancel),
                clickBtn2Handler: (s, e) => ClickEventHandler.Run(() => { }, doubleClickProtection: false));
        }
    }
}
