/*
 * Displays the details of a single plan and a terms-of-use page in Android fragments. The generic
 * base inflates the plan layout and binds the view model's Plan to a PlanView and its card. It
 * wires the progress and retry views and attaches the click handlers only between OnStart and
 * OnStop. Subclasses supply the refresh and button behaviour. The guest variant only links out,
 * while the user variant confirms a tariff switch or a criteria change and runs it through the
 * view model behind a progress dialog. The terms fragment loads its text once and renders it into
 * a WebView with an inline stylesheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Plugin.CurrentActivity;
using ReactiveUI;
using Square.Picasso;
using AndroidX.AppCompat.Widget;
using AndroidX.CardView.Widget;
using CheeseBind;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    /// <summary>
    /// Subclasses provide three pieces: RefreshAsync, which also serves as the retry action of the
    /// exception view, and the handlers for the main and criteria buttons, which OnStart attaches.
    /// </summary>
    public abstract class PlanFragment<T> : RoutableFragment<T> where T : BaseViewModel, IPlanViewModel, new()
    {
        /// <summary>
        /// Both views are assigned in OnCreateView, and OnStart and the subclasses dereference
        /// them, so they must not be touched before the view has been created.
        /// </summary>
        protected CardView _planCardView;
        protected PlanView _planView;

        protected abstract Task RefreshAsync();

        protected abstract void Button_Click(object sender, EventArgs eventArgs);

        protected abstract void CriteriaButton_Click(object sender, EventArgs eventArgs);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_plan, container, false);
            SetSupportActionBar(view);

            _planCardView = view.FindViewById<CardView>(Resource.Id.plan_card_view);
            _planView = view.FindViewById<PlanView>(Resource.Id.current_plan_view);
            var progress = view.FindViewById(Resource.Id.progress);
            // The retry action calls the subclass's RefreshAsync, so a retry re-reads the plan id
            // from Arguments exactly as the first load did.
            var exceptionView = view.FindViewById<RecoverableExceptionView>(Resource.Id.exceptionView).WithAsyncRetryAction(RefreshAsync);

            Subscriptions = new List<IDisposable>
            {
                ViewModel.WhenAnyValue(vm => vm.Plan)
                    .Subscribe(currentPlan =>
                    {
                        // PlanView.Set decides the view's own visibility from the plan it is
                        // given.
                        _planView.Set(currentPlan);

                        // The card copies that visibility, so an empty plan hides the card along
                        // with its content.
                        _planCardView.Visibility = _planView.Visibility;
                    }),
                ViewModel.SubscribeOnRefresh(progress),
                ViewModel.SubscribeOnExceptionThrown(exceptionView,
                    () => _planCardView.Visibility)
            };
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Handlers are attached here and removed in OnStop with the same method groups; the
            // pairing keeps a stop/start cycle from attaching a second copy of each handler.
            _planView.SiteUrlTextView.Click += SiteUrl_Click;
            _planView.Button.Click += Button_Click;
            _planView.ChangeCriteriaButton.Click += CriteriaButton_Click;
        }

        public override void OnStop()
        {
            base.OnStop();

            _planView.SiteUrlTextView.Click -= SiteUrl_Click;
            _planView.Button.Click -= Button_Click;
            _planView.ChangeCriteriaButton.Click -= CriteriaButton_Click;
        }

        private void SiteUrl_Click(object sender, EventArgs eventArgs)
        {
            // Reads the plan currently held by the view model, so it relies on Plan having been
            // set by OnCreate or a refresh before the link can be tapped.
            Open(ViewModel.Plan.Metadata.SiteUrl);
        }
    }

    public class GuestPlanFragment : PlanFragment<GuestPlanViewModel>
    {
        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Bundle.GetLong returns 0 when the "id" key is absent, so a missing argument looks up
            // plan 0.
            var planId = Arguments.GetLong("id");

            // The plan is taken from the already loaded list when its data is complete; otherwise
            // it is fetched by id.
            var tariff = ViewModel?.AllPlans?.FirstOrDefault(x => x.Id == planId);

            if (tariff.IsComplete())
            {
                ViewModel.Plan = tariff;
            }
            else
            {
                await RefreshAsync();
            }
        }

        protected override async Task RefreshAsync()
        {
            var planId = Arguments.GetLong("id");
            await ViewModel.RefreshAsync(planId);
        }

        protected override void Button_Click(object sender, EventArgs eventArgs)
        {
            // The button leaves the plan screen and opens the general plans page link provided by
            // the link service.
            Open(ViewModel.LinkService.Get(LinkType.PlansPage));
        }

        protected override void CriteriaButton_Click(object sender, EventArgs eventArgs)
        {
            //do nothing;
        }
    }

    public class UserPlanFragment : PlanFragment<UserPlanViewModel>
    {
        /// <summary>
        /// Lets the static ChangeTariff call back into an instance method, so that the confirmation
        /// dialog can be built without a fragment.
        /// </summary>
        public delegate Task ChangeTariffDelegate(long externalId);

        private static readonly string TAG = nameof(UserPlanFragment);

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var planId = Arguments.GetLong("id");

            var tariff = ViewModel?.AllPlans?.FirstOrDefault(x => x.Id == planId);

            // Username is set before any refresh so the view model has it when it loads the plan.
            ViewModel.Username = Arguments.GetString("username");

            if (tariff.IsComplete())
            {
                ViewModel.Plan = tariff;
            }
            else
            {
                await RefreshAsync();
            }
        }

        protected override async Task RefreshAsync()
        {
            var planId = Arguments.GetLong("id");

            try
            {
                await ViewModel.RefreshAsync(planId);
            }
            catch
            {
                // Any refresh failure restarts the activity with a deep link that carries the same
                // plan id, reopening this plan.
                Router.RestartActivity($"volnaapp://content/tariff/{planId}");
            }
        }

        private async Task RefreshCurrentPlanAsync()
        {
            var planId = Arguments.GetLong("id");

            try
            {
                // The inner view model is refreshed first and the plan second, both under the
                // fragment's cancellation token.
                await ViewModel?.InnerViewModel.RefreshAsync(CancellationToken);

                await ViewModel.RefreshAsync(planId, CancellationToken);
            }
            catch
            {
                Router.RestartActivity("volnaapp://content/tariffs/0000");
            }
        }

        private async Task ChangeTariffAsync(long externalId)
        {
            // The progress dialog is shown before the request and dismissed in finally, so every
            // outcome, including an exception, closes it.
            var dialog = AndroidUtilities.ShowProgressDialog();
            try
            {
                await ViewModel.ChangeAsync(externalId);

                // On success the button is disabled and relabelled as the current plan, so the
                // switch cannot be submitted again from this screen.
                _planView.Button.Enabled = false;
                _planView.Button.SetText(Resource.String.plan_state_current);

                DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.message_success),
                    Activity.GetString(Resource.String.message_tariff_changed), null, null);
            }
            catch (Exception e) when (e.IsUnauthorized())
            {
                Router.RestartActivity($"volnaapp://content/tariff/{ViewModel.Plan.Id}");
            }
            catch (Exceptions.ApiException e)
            {
                var dialogBuilder = new DialogBuilder()
                    .SetTitle(Resource.String.error_while_changing_tariff)
                    .EnablePositiveButton();

                // The server's failure reason is shown only when present; otherwise the dialog
                // carries just its title.
                var failure = e.GetDeserializedContentOrDefault<Failure>()?.Reason;
                if (failure.IsPresent())
                {
                    dialogBuilder.SetMessage(failure);
                }

                dialogBuilder.Show();
            }
            catch (Exception)
            {
                new DialogBuilder()
                    .SetTitle(Resource.String.error_while_changing_tariff)
                    .EnablePositiveButton()
                    .Show();
            }
            finally
            {
                dialog.Dismiss();
            }
        }

        protected override void Button_Click(object sender, EventArgs eventArgs)
        {
            ClickEventHandler.Run(() =>
            {
                // For an activated plan the button navigates away: with a "route" argument it
                // replaces the screen with the user plans menu, otherwise it goes back. For a plan
                // that can be activated it resets the criteria selection and asks for
                // confirmation. Any other status does nothing.
                if (ViewModel.Plan.Metadata.ActivationStatus == ActivationStatus.Activated)
                {
                    var route = Arguments.GetString("route");
                    if (route.IsPresent())
                    {
                        Router.Replace(Resource.Id.menu_user_plans);
                    }
                    else
                    {
                        Activity.OnBackPressed();
                    }
                }
                else if (ViewModel.Plan.Metadata.ActivationStatus == ActivationStatus.CanBeActivated)
                {
                    _planView.ResetCriteriaDefault();
                    ChangeTariff(ViewModel.Plan, ChangeTariffAsync);
                }
            });
        }

        /// <summary>
        /// Builds the confirmation text in up to three blocks, each separated from earlier text by
        /// a blank line only when earlier text exists. The first is the activation price, the
        /// second the set criteria joined with ", ", and the third a fixed note. For example, price
        /// "P" with criteria A and B gives "P", a blank line, the sentence naming "A, B", a blank
        /// line, then the note.
        /// </summary>
        public static void ChangeTariff(Content<Plan> tariff, ChangeTariffDelegate changeTariffAsync)
        {
            var message = "";

            var tariffActivationPricing = tariff.Metadata.ActivationPrice;

            if (tariffActivationPricing.IsPresent())
            {
                message = tariffActivationPricing ?? "";
            }

            if (tariff.Metadata.TariffCriteria)
            {
                // Only criteria marked as set are listed, each formatted from its unlimited flag,
                // value and unit.
                var valuesList = tariff.Metadata.TariffCriteriaValues
                    .Where(x => x.TariffCriterionSet)
                    .Select(x => CriteriaValue.GetValueWithUnit(x.TariffCriterionUnlim, x.TariffCriterionValue,
                        x.TariffCriterionUnit));

                var str = "";
                var i = 0;
                // The counter puts ", " before every item except the first; for no items str stays
                // empty and the criteria sentence is skipped, leaving only the note.
                foreach (var crit in valuesList)
                {
                    if (i > 0) str += ", ";
                    str += crit;
                    i++;
                }

                if (str.IsPresent())
                {
                    message += message.IsPresent() ? "\n\n" : "";
                    message += "Вам будет подключено " + str + ".";
                }

                message += message.IsPresent() ? "\n\n" : "";
                message += "Изменить настройки тарифа вы сможете через 5 минут после перехода на него.";
            }

            DialogBuilder.ShowDialogOneButtonsWithCancel("Перейти на тариф «" + tariff.Title + "»?", message, "Перейти", (s, e) =>
            {
                // The switch is requested with the plan's ExternalId, not its Id.
                ClickEventHandler.Run(async () => await changeTariffAsync(tariff.ExternalId));
            }, true);
        }

        protected override void CriteriaButton_Click(object sender, EventArgs eventArgs)
        {
            // Criteria can only be changed on the activated plan; for any other status the button
            // does nothing.
            if (ViewModel.Plan.Metadata.ActivationStatus == ActivationStatus.Activated)
            {
                DialogBuilder.ShowDialogOneButtonsWithCancel(Activity.GetString(Resource.String.attention), Activity.GetString(Resource.String.message_setting_tariff_5_min), Activity.GetString(Resource.String.action_change), (s, e) =>
                {
                    // The selected values are read when the user confirms, not when the dialog
                    // opens.
                    ClickEventHandler.Run(async () => await ChangeCriteriaAsync(_planView.GetSelectedValuesIgnoreInitialSet()));
                }, true);
            }
        }

        private async Task ChangeCriteriaAsync(Dictionary<int, int> listCriteria)
        {
            var dialog = AndroidUtilities.ShowProgressDialog();
            try
            {
                var result = await ViewModel.ChangeCriteriaAsync(listCriteria);

                // The first result with a non-zero code is treated as the failure and its message
                // is shown; a null result falls through to the success branch.
                var res = result?.FirstOrDefault(x => x.ResultCode != 0);

                if (res is not null)
                {
                    DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.error_title_changing_criteria), res.ResultMessage, Activity.GetString(Resource.String.action_OK), async (sender, args) =>
                    {
                        await RefreshCurrentPlanAsync();
                    });
                }
                else
                {
                    // On success the criteria button is disabled and relabelled as current; the
                    // success text is the first zero-code message, or a fixed string when there is
                    // none.
                    _planView.ChangeCriteriaButton.Enabled = false;
                    _planView.ChangeCriteriaButton.SetText(Resource.String.plan_state_criteria_current);

                    DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.message_success_criteria),
                        result?.FirstOrDefault(x => x.ResultCode == 0)?.ResultMessage ?? Activity.GetString(
                            Resource.String.msg_change_tariff_criteria_on_activating),
                        Activity.GetString(Resource.String.action_OK),
                        async (sender, args) => { await RefreshCurrentPlanAsync(); });
                }
            }
            catch (Exception e) when (e.IsUnauthorized())
            {
                Router.RestartActivity($"volnaapp://content/tariff/{ViewModel.Plan.Id}");
            }
            catch (Exceptions.ApiException e) when (e.IsForbiddenForUser())
            {
                SwitchToMainUser();
            }
            catch (Exceptions.ApiException e)
            {
                DialogBuilder.ShowDialogOneButtonOK(
                    Activity.GetString(Resource.String.error_title_changing_criteria),
                    e.GetDeserializedContentOrDefault<Failure>()?.Reason,
                    Activity.GetString(Resource.String.action_OK),
                    async (sender, args) => { await RefreshCurrentPlanAsync(); });
            }
            catch (Exception e)
            {
                // Unexpected errors are logged with their stack trace and shown without a message
                // or follow-up refresh.
                LogHelper.E(TAG, e.Message + "\n" + e.StackTrace);
                DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.error_while_changing_criteria),
                    null, Activity.GetString(Resource.String.action_OK), null);
            }
            finally
            {
                dialog.Dismiss();
            }
        }
    }

    public class TermsOfUseFragment : RoutableFragment<TermsOfUseViewModel>
    {
        /// <summary>
        /// The stylesheet is passed to Render alongside the content on every update.
        /// </summary>
        private static readonly string style = "<style type=\"text/css\"><!-- @font-face { font-family: 'Mint-Regular'; src: url('fonts/mint_regular.otf'); } html, body { width: 100%; height: 100%; padding: 8px 0px 0px 0px; margin: 0; font-family: 'Mint-Regular'; font-size: 16px; color: #565656; } --></style>";

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The text is loaded once per fragment creation; the retry action below repeats the
            // same call.
            await ViewModel.RefreshAsync(CancellationToken);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_terms, container, false);
            SetSupportActionBar(view, Resource.String.title_terms_of_use);

            var progress = view.FindViewById(Resource.Id.terms_progress);

            var exceptionView = view.FindViewById<RecoverableExceptionView>(Resource.Id.terms_exception_view)
                .WithAsyncRetryAction(async () => await ViewModel.RefreshAsync(CancellationToken));

            var webView = view.FindViewById<WebView>(Resource.Id.webView);
            webView.UseDefaultSettings();

            Subscriptions = new List<IDisposable>
            {
                ViewModel.WhenAnyValue(vm => vm.TermsOfUse)
                    .Subscribe(termsOfUse =>
                    {
                        // Appending "<br/>" also covers a null value before loading finishes,
                        // because concatenating null in C# yields just "<br/>".
                        webView.Render(termsOfUse + "<br/>", style);
                    }),
                ViewModel.SubscribeOnRefresh(progress),
                ViewModel.SubscribeOnExceptionThrown(exceptionView)
            };
            return view;
        }
    }
}
