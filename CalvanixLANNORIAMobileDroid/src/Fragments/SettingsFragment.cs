/*
 * Lets the user view the phone number, toggle automatic login and change the password.
 * OnCreateView looks up the controls and stores them in public properties, which the ReactiveUI
 * bindings address by property path. The bindings carry values both ways between the controls and
 * SettingsViewModel, and the two password validation messages are bound to their input layouts.
 * The update button calls the view model's UpdatePasswordAsync behind a progress dialog and shows
 * a confirmation when it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Android.Widget;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.ViewModels;
using Android.OS;
using Android.Views;
using Google.Android.Material.TextField;
using AndroidX.AppCompat.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;


namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class SettingsFragment : RoutableFragment<SettingsViewModel>
    {
        public TextView PhoneNumberTextView { get; set; }
        public SwitchCompat AutomaticLoginSwitch { get; set; }
        public TextInputLayout CurrentPasswordInputLayout { get; set; }
        public TextInputEditText CurrentPasswordInput { get; set; }
        public TextInputLayout NewPasswordInputLayout { get; set; }
        public TextInputEditText NewPasswordInput { get; set; }
        public AppCompatButton UpdatePasswordButton { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_settings, container, attachToRoot: false);
            this.SetSupportActionBar(view, Resource.String.fragment_settings_title);

            // UI
            PhoneNumberTextView = view.FindViewById<TextView>(Resource.Id.fragment_settings_phone_number_text_view);
            AutomaticLoginSwitch = view.FindViewById<SwitchCompat>(Resource.Id.fragment_settings_automatic_login_switch);
            CurrentPasswordInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.current_password_input_layout);
            // Each password field is looked up inside its own TextInputLayout, then set to
            // password input, with a visibility toggle on the layout.
            CurrentPasswordInput = CurrentPasswordInputLayout.FindViewById<TextInputEditText>(Resource.Id.current_password_input);
            CurrentPasswordInput.UsePasswordInputType();
            CurrentPasswordInputLayout.EnablePasswordToggle();
            NewPasswordInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.new_password_input_layout);
            NewPasswordInput = NewPasswordInputLayout.FindViewById<TextInputEditText>(Resource.Id.new_password_input);
            NewPasswordInput.UsePasswordInputType();
            NewPasswordInputLayout.EnablePasswordToggle();
            UpdatePasswordButton = view.FindViewById<AppCompatButton>(Resource.Id.settings_update_password_button);

            // Bindings
            var phoneNumberBinding = this.Bind(ViewModel, vm => vm.PhoneNumber, v => v.PhoneNumberTextView.Text);
            // Bind works both ways: checking the switch writes RememberUser, and a change to
            // RememberUser in the view model moves the switch.
            var rememberUserBinding = this.Bind(ViewModel, vm => vm.RememberUser, v => v.AutomaticLoginSwitch.Checked);
            // Text typed in each password field updates CurrentPassword or NewPassword, and a
            // change to those properties in the view model is written back into the field.
            var currentPasswordBinding = this.Bind(ViewModel, vm => vm.CurrentPassword, v => v.CurrentPasswordInput.Text);
            var newPasswordBinding = this.Bind(ViewModel, vm => vm.NewPassword, v => v.NewPasswordInput.Text);
            this.BindError(vm => vm.CurrentPasswordValidationMessage, CurrentPasswordInputLayout);
            this.BindError(vm => vm.NewPasswordValidationMessage, NewPasswordInputLayout);
            // The bindings above are tracked with the exception subscription, so they are disposed
            // with it.
            Subscriptions = new List<IDisposable>
            {
                phoneNumberBinding,
                rememberUserBinding,
                currentPasswordBinding,
                newPasswordBinding,
                ViewModel.SubscribeOnExceptionThrown()
            };

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // The handler is attached in OnStart and detached in OnStop, so it runs only while the
            // fragment is started and is never attached twice across restarts.
            UpdatePasswordButton.Click += UpdatePasswordButton_Click;
        }

        public override void OnStop()
        {
            base.OnStop();

            UpdatePasswordButton.Click -= UpdatePasswordButton_Click;
        }

        private async void UpdatePasswordButton_Click(object sender, EventArgs e)
        {
            await ClickEventHandler.RunAsync(async () =>
            {
                // The dialog is dismissed in finally, so it closes whether the update succeeds or
                // throws.
                var progressDialog = AndroidUtilities.ShowProgressDialog();
                try
                {
                    // If UpdatePasswordAsync throws, the confirmation dialog is skipped, and the
                    // empty catch keeps the exception inside this handler.
                    await ViewModel.UpdatePasswordAsync();
                    new DialogBuilder()
                        .SetMessage("Пароль успешно изменен")
                        .EnablePositiveButton()
                        .Show();
                }
                catch { }
                finally
                {
                    progressDialog.Dismiss();
                }
            });
        }
    }
}
