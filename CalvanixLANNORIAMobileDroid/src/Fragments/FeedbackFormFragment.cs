/*
 * Shows a feedback form whose phone, email, name and message fields are bound to a
 * FeedbackViewModel, with the view model's validation messages shown as errors on the matching
 * input layouts. OnCreateView builds the view, wires the bindings and reads an int "theme"
 * argument that picks both a header text and a theme string for the view model. The submit handler
 * is attached in OnStart and detached in OnStop. A click checks IsValid, shows a loading dialog
 * while SendFeedbackAsync runs, and on success shows a dialog whose OK button pops back through
 * the router.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Telephony;
using Android.Text;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using CheeseBind;
using Google.Android.Material.TextField;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.FeedbackService;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
	public class FeedbackFormFragment : RoutableFragment<FeedbackViewModel>
	{
		public TextView PredefinedThemeTextView { get; set; }

		public AppCompatEditText PhoneNumberInput { get; set; }

		public AppCompatEditText EmailInput { get; set; }

		public AppCompatEditText NameInput { get; set; }

		public AppCompatEditText MessageInput { get; set; }

		private TextInputLayout PhoneNumberInputLayout { get; set; }

		private TextInputLayout EmailInputLayout { get; set; }

		private TextInputLayout MessageInputLayout { get; set; }

		private Button SubmitButton { get; set; }

		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			// Inflated with attachToRoot false, so the returned view is attached by the fragment
			// machinery rather than added to container here.
			var view = inflater.Inflate(Resource.Layout.form_feedback, container, false);

			SetSupportActionBar(view, Resource.String.feedback_header);

			PredefinedThemeTextView = view.FindViewById<TextView>(Resource.Id.tv_predefined_theme);
			PhoneNumberInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.phone_number_input_layout);
			// The editable fields are looked up inside their TextInputLayout, which is the view
			// that BindError later gives the error text.
			PhoneNumberInput = PhoneNumberInputLayout.FindViewById<AppCompatEditText>(Resource.Id.phone_number_input);
			// Reformats the phone number as the user types, using the numbering conventions of the
			// region code RU.
			PhoneNumberInput.AddTextChangedListener(new PhoneNumberFormattingTextWatcher("RU"));
			EmailInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.email_input_layout);
			EmailInput = EmailInputLayout.FindViewById<AppCompatEditText>(Resource.Id.email_input);
			NameInput = view.FindViewById<AppCompatEditText>(Resource.Id.name_input);
			MessageInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.message_input_layout);
			MessageInput = MessageInputLayout.FindViewById<AppCompatEditText>(Resource.Id.message_input);
			SubmitButton = view.FindViewById<Button>(Resource.Id.submit_button);

			// ReactiveUI's Bind keeps each view model property and the field's Text in step in
			// both directions.
			this.Bind(ViewModel, vm => vm.PhoneNumber, v => v.PhoneNumberInput.Text);
			this.Bind(ViewModel, vm => vm.Email, v => v.EmailInput.Text);
			this.Bind(ViewModel, vm => vm.Name, v => v.NameInput.Text);
			this.Bind(ViewModel, vm => vm.UserMessage, v => v.MessageInput.Text);

			this.BindError(vm => vm.PhoneNumberValidationMessage, PhoneNumberInputLayout);
			this.BindError(vm => vm.EmailValidationMessage, EmailInputLayout);
			this.BindError(vm => vm.UserMessageValidationMessage, MessageInputLayout);

			Subscriptions = new List<IDisposable>
			{
				ViewModel.SubscribeOnExceptionThrown()
			};

			// Arguments is dereferenced without a null check, so it must be set. A missing "theme"
			// key reads as 0 from GetInt and is cast to Theme like any other value.
			var themeType = (Theme) Arguments.GetInt("theme");
			switch (themeType)
			{
				case Theme.Outage:
					SetPredefinedTheme(Resource.String.feedback_theme_find_error, Resource.String.feedback_theme_find_error_v2);
					break;
				case Theme.Bug:
					SetPredefinedTheme(Resource.String.feedback_theme_find_error_proceed, Resource.String.feedback_theme_find_error_proceed_v2);
					break;
				case Theme.Review:
					SetPredefinedTheme(Resource.String.feedback_theme_other, Resource.String.feedback_theme_other_v2);
					break;
				// Any unmatched value hides the header and leaves ViewModel.Theme unset by this
				// fragment.
				default:
					PredefinedThemeTextView.Visibility = Android.Views.ViewStates.Gone;
					break;
			}

			return view;
		}

		public override void OnStart()
		{
			base.OnStart();

			// Attaching here and detaching in OnStop keeps one handler registered across stop and
			// start cycles, so a restarted fragment does not submit twice per click.
			SubmitButton.Click += SubmitButton_Click;
		}

		public override void OnStop()
		{
			base.OnStop();

			SubmitButton.Click -= SubmitButton_Click;
		}

		/// <summary>
		/// The first id is shown as the header, and the second is resolved through the activity and
		/// stored as the view model's Theme.
		/// </summary>
		private void SetPredefinedTheme(int headerResourceId, int themeResourceId)
		{
			PredefinedThemeTextView.SetText(headerResourceId);

			ViewModel.Theme = Activity.GetString(themeResourceId);
		}

		private async void SubmitButton_Click(object sender, EventArgs e)
		{
			await ClickEventHandler.RunAsync(async () =>
			{
				ProgressDialog dialog = null;

				// An invalid form returns before any dialog is created, so nothing needs
				// dismissing.
				if (!ViewModel.IsValid)
				{
					return;
				}

				dialog = ViewModel.StartLoadingDialog(Activity);

				var isSent = await ViewModel.SendFeedbackAsync();

				dialog.SafeDismiss();

				// A false result shows nothing further here.
				if (isSent)
				{
					// The dialog cannot be cancelled, so the user must press OK, which hands this
					// fragment's Router to PopbackOnClickListener.
					new AlertDialog.Builder(Activity)
						.SetTitle(Resource.String.caption_success)
						.SetMessage(Resource.String.message_feedback_success)
						.SetPositiveButton(Resource.String.dialog_ok, new PopbackOnClickListener(Router))
						.SetCancelable(false)
						.Show();
				}
			}, true, true);
		}
	}
}
