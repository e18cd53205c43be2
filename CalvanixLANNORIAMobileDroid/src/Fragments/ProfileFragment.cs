/*
 * Shows the account profile screen: the balance, tariff, usage indicators, banners, promotion
 * buttons and balance-conversion actions of one user. OnCreate puts the "username" argument into
 * the view model and starts a refresh. OnCreateView finds every view and subscribes to view-model
 * properties, so each change redraws its part of the screen. OnStart attaches the fixed click
 * handlers and OnStop detaches them. Button actions open dialogs or other fragments, call the view
 * model for conversions, tariff changes and service changes, and then refresh the view model.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.ViewModels;
using ClickEventHandler = Calvanix.LANNORIA.Mobile.Droid.Helpers.ClickEventHandler;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    /// <summary>
    /// Binds a ProfileViewModel to the profile layout; the View fields below are filled once in
    /// OnCreateView and used by the subscriptions and handlers afterwards.
    /// </summary>
    public class ProfileFragment : RoutableFragment<ProfileViewModel>
    {
        /// <summary>
        /// Log tag used by OpenPromoteButton.
        /// </summary>
        private static readonly string TAG = nameof(ProfileFragment);

        /// <summary>
        /// The toolbar title layout becomes clickable, with its down arrow visible, only while the
        /// view model has accounts.
        /// </summary>
        private LinearLayout _toolbar_title_layout;
        private ImageView _toolbar_title_arrow_down;
        private LocationSpinner _locationSpinner;
        private RelativeLayout _topUpButton;
        private RelativeLayout _refreshButton;
        private ImageView _refreshButtonIcon;
        /// <summary>
        /// Spinning animation for the refresh icon; AnimateRefreshIcon switches its RepeatCount
        /// between infinite and zero.
        /// </summary>
        private Android.Views.Animations.RotateAnimation _refreshButtonIconAnimation;
        private TextView _tpTextView;
        private TextView _balanceTextView;
        private TextView _refreshTimestampTextView;
        private TextView _indicatorsPlaceholder;
        /// <summary>
        /// Circular and linear lists come in pairs: one for prepaid packages and one (the "RB"
        /// variant) for resource balances.
        /// </summary>
        private RecyclerView _circularIndicatorsRecyclerView;
        private RecyclerView _circularRBIndicatorsRecyclerView;
        private RecyclerView _linearIndicatorsRecyclerView;
        private RecyclerView _linearRBIndicatorsRecyclerView;
        private RecyclerView _resourceBalancesRecyclerView;
        private RecyclerView _packagesRecyclerView;
        private LinearLayout _navigationButtonPlans;
        private LinearLayout _navigationButtonServices;
        private LinearLayout _navigationButtonSupport;
        /// <summary>
        /// Banner carousel fed from ViewModel.Banners.
        /// </summary>
        private SliderView _sliderView;
        /// <summary>
        /// Container of the two conversion buttons; SetUser shows it only when the user has
        /// resource-balance conversions.
        /// </summary>
        private ViewGroup _balanceConversionLayout;
        private AndroidX.AppCompat.Widget.AppCompatButton _btnConversionTrafficToMinute;
        private AndroidX.AppCompat.Widget.AppCompatButton _btnConversionMinuteToTraffic;
        /// <summary>
        /// Up to three promotion slots, each a layout with a label; only the first three
        /// PromoteButtons entries are ever shown.
        /// </summary>
        private ViewGroup _promotionButtonsLayout;
        private LinearLayout _promotionButtonLayout0;
        private LinearLayout _promotionButtonLayout1;
        private LinearLayout _promotionButtonLayout2;
        private TextView _promotionButtonText0;
        private TextView _promotionButtonText1;
        private TextView _promotionButtonText2;

        /// <summary>
        /// Async void lifecycle override: the username must be set before the refresh is awaited,
        /// and RefreshAsync catches every exception itself, so nothing escapes this method.
        /// </summary>
        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ViewModel.Username = Arguments.GetString("username");

            // OnCreateView runs later than this call starts. Its WhenAnyValue subscriptions emit
            // the current value as soon as they subscribe, so data loaded here is drawn once the
            // views exist.
            await RefreshAsync();
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_profile, container, false);

            // The toolbar title is the same "username" argument, formatted with the
            // TelephoneNumber string format.
            SetSupportActionBar(view, Arguments.GetString("username").ToString(StringFormat.TelephoneNumber));

            _toolbar_title_layout = view.FindViewById<LinearLayout>(Resource.Id.toolbar_title_layout)!;
            _toolbar_title_arrow_down = view.FindViewById<ImageView>(Resource.Id.toolbar_title_arrow_down)!;
            _locationSpinner = view.FindViewById<LocationSpinner>(Resource.Id.locationSpinner)!;
            _topUpButton = view.FindViewById<RelativeLayout>(Resource.Id.topUpButton)!;
            _refreshButton = view.FindViewById<RelativeLayout>(Resource.Id.refreshButton)!;
            _refreshButtonIcon = view.FindViewById<ImageView>(Resource.Id.refreshButtonIcon)!;
            // Rotates 0 to 360 degrees around the icon's own centre (0.5, 0.5 relative to self) at
            // a constant speed, one turn per 700 ms, repeating until AnimateRefreshIcon sets
            // RepeatCount to 0.
            _refreshButtonIconAnimation = new Android.Views.Animations.RotateAnimation(0, 360, Android.Views.Animations.Dimension.RelativeToSelf, 0.5f, Android.Views.Animations.Dimension.RelativeToSelf, 0.5f)
            {
                Interpolator = new Android.Views.Animations.LinearInterpolator(),
                RepeatCount = Android.Views.Animations.Animation.Infinite,
                Duration = 700
            };
            _tpTextView = view.FindViewById<TextView>(Resource.Id.tpTextView)!;
            _balanceTextView = view.FindViewById<TextView>(Resource.Id.balanceTextView)!;
            _refreshTimestampTextView = view.FindViewById<TextView>(Resource.Id.refreshTimestampTextView)!;
            _indicatorsPlaceholder = view.FindViewById<TextView>(Resource.Id.indicatorsPlaceholder)!;
            _circularIndicatorsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.circularIndicatorsRecyclerView)!;
            _circularRBIndicatorsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.circularRBIndicatorsRecyclerView)!;
            _linearIndicatorsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.linearIndicatorsRecyclerView)!;
            _linearRBIndicatorsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.linearRBIndicatorsRecyclerView)!;
            _resourceBalancesRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.resourceBalancesRecyclerView)!;
            _packagesRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.packagesRecyclerView)!;
            
            _promotionButtonsLayout = view.FindViewById<ViewGroup>(Resource.Id.promotionButtonsLayout)!;
            // Hidden from the start so that an empty promotion row never shows before
            // PromoteButtons has a value; the PromoteButtons subscription controls it from then
            // on.
            _promotionButtonsLayout.Visibility = ViewStates.Gone;
            _promotionButtonLayout0 = view.FindViewById<LinearLayout>(Resource.Id.promotionButtonLayout0)!;
            _promotionButtonText0 = view.FindViewById<TextView>(Resource.Id.promotionButtonText0)!;
            _promotionButtonLayout1 = view.FindViewById<LinearLayout>(Resource.Id.promotionButtonLayout1)!;
            _promotionButtonText1 = view.FindViewById<TextView>(Resource.Id.promotionButtonText1)!;
            _promotionButtonLayout2 = view.FindViewById<LinearLayout>(Resource.Id.promotionButtonLayout2)!;
            _promotionButtonText2 = view.FindViewById<TextView>(Resource.Id.promotionButtonText2)!;

            _balanceConversionLayout = view.FindViewById<ViewGroup>(Resource.Id.balanceConversionLayout)!;
            // Hidden until SetUser finds resource-balance conversions on the user.
            _balanceConversionLayout.Visibility = ViewStates.Gone;
            _btnConversionTrafficToMinute = view.FindViewById<AndroidX.AppCompat.Widget.AppCompatButton>(Resource.Id.btnConversionTrafficToMinute)!;
            _btnConversionMinuteToTraffic = view.FindViewById<AndroidX.AppCompat.Widget.AppCompatButton>(Resource.Id.btnConversionMinuteToTraffic)!;

            _navigationButtonPlans = view.FindViewById<LinearLayout>(Resource.Id.navigationButtonPlans)!;
            _navigationButtonServices = view.FindViewById<LinearLayout>(Resource.Id.navigationButtonServices)!;
            _navigationButtonSupport = view.FindViewById<LinearLayout>(Resource.Id.navigationButtonSupport)!;

            _sliderView = view.FindViewById<SliderView>(Resource.Id.sliderView)!;
            
            // Every subscription is kept in the base class's Subscriptions list. The handlers
            // write straight into the View fields found above, so these subscriptions must be
            // created after the lookups.
            Subscriptions = new List<IDisposable>
            {
                ViewModel.WhenAnyValue(vm => vm.IsRefreshing).Subscribe(AnimateRefreshIcon),
                ViewModel.SubscribeOnExceptionThrown(),
                ViewModel.WhenAnyValue(x => x.CurrentCity).Subscribe(currentCity => _locationSpinner.SetSelection(currentCity!)),
                ViewModel.WhenAnyValue(x => x.Cities).Subscribe((cities) => _locationSpinner.SetItems(cities!)),
                ViewModel.WhenAnyValue(vm => vm.User).Subscribe(user =>
                {
                    // Skipped until a user has loaded, so the text views keep their layout
                    // defaults until then.
                    if (user == null)
                    {
                        return;
                    }

                    SetUser(user);
                }),
                ViewModel.WhenAnyValue(x => x.Banners).Subscribe(items =>
                {
                    // A missing banner list leaves the slider with whatever items it already has.
                    if (items.AreMissing())
                    {
                        return;
                    }

                    _sliderView.SetItems(items);
                }),
                ViewModel.WhenAnyValue(x => x.Accounts).Subscribe((accounts) =>
                {
                    // Without accounts, the account-list handler is removed and the title stops
                    // acting as a button.
                    if (accounts.IsMissing())
                    {
                        _toolbar_title_layout.Click -= NavigationButtonAccounts_Click;
                        _toolbar_title_layout.Clickable = false;
                        _toolbar_title_arrow_down.Visibility = ViewStates.Gone;
                        return;
                    }

                    // Removing before adding keeps exactly one handler attached even when Accounts
                    // emits many times.
                    _toolbar_title_layout.Click -= NavigationButtonAccounts_Click;
                    _toolbar_title_layout.Click += NavigationButtonAccounts_Click;
                    _toolbar_title_layout.Clickable = true;
                    _toolbar_title_arrow_down.Visibility = ViewStates.Visible;
                }),
                ViewModel.WhenAnyValue(x => x.PromoteButtons).Subscribe((promoteButtons) =>
                {
                    // Shown only for a present, non-empty list. All three slots are reset to Gone
                    // first, so a slot that a longer earlier list showed is hidden again when a
                    // shorter list arrives.
                    if (promoteButtons.IsPresent() && promoteButtons.Count > 0)
                    {
                        _promotionButtonsLayout.Visibility = ViewStates.Visible;
                        _promotionButtonLayout0.Visibility = ViewStates.Gone;
                        _promotionButtonLayout1.Visibility = ViewStates.Gone;
                        _promotionButtonLayout2.Visibility = ViewStates.Gone;

                        // A slot appears only when its entry exists and has a label. Its click
                        // handler is removed and re-added so it stays attached once across
                        // emissions.
                        if (promoteButtons.ElementAtOrDefault(0) != null && promoteButtons.ElementAt(0).Metadata.Label.IsPresent())
                        {
                            _promotionButtonText0.Text = promoteButtons.ElementAt(0).Metadata.Label;
                            _promotionButtonLayout0.Visibility = ViewStates.Visible;
                            _promotionButtonLayout0.Click -= PromoteButtom0_Click;
                            _promotionButtonLayout0.Click += PromoteButtom0_Click;
                        }

                        if (promoteButtons.ElementAtOrDefault(1) != null && promoteButtons.ElementAt(1).Metadata.Label.IsPresent())
                        {
                            _promotionButtonText1.Text = promoteButtons.ElementAt(1).Metadata.Label;
                            _promotionButtonLayout1.Visibility = ViewStates.Visible;
                            _promotionButtonLayout1.Click -= PromoteButtom1_Click;
                            _promotionButtonLayout1.Click += PromoteButtom1_Click;
                        }

                        if (promoteButtons.ElementAtOrDefault(2) != null && promoteButtons.ElementAt(2).Metadata.Label.IsPresent())
                        {
                            _promotionButtonText2.Text = promoteButtons.ElementAt(2).Metadata.Label;
                            _promotionButtonLayout2.Visibility = ViewStates.Visible;
                            _promotionButtonLayout2.Click -= PromoteButtom2_Click;
                            _promotionButtonLayout2.Click += PromoteButtom2_Click;
                        }

                        // Count includes entries without labels. For example, two entries centre
                        // slot 0, while one or three entries align it to the start and centre it
                        // vertically.
                        if (promoteButtons.Count == 2)
                        {
                            _promotionButtonLayout0.SetGravity(GravityFlags.Center);
                        }
                        else
                        {
                            _promotionButtonLayout0.SetGravity(GravityFlags.Start | GravityFlags.CenterVertical);
                        }
                    }
                    else
                    {
                        // A null or empty PromoteButtons hides the whole promotion row.
                        _promotionButtonsLayout.Visibility = ViewStates.Gone;
                    }
                }),
            };

            return view;
        }


        /// <summary>
        /// These handlers are attached only between OnStart and OnStop, paired one-to-one with the
        /// removals in OnStop. The account and promotion handlers are managed by the subscriptions
        /// instead.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            _locationSpinner.ItemSelected += LocationSpinner_ItemSelected;
            _topUpButton.Click += TopUpButton_Click;
            _refreshButton.Click += RefreshButton_Click;
            _navigationButtonPlans.Click += NavigationButtonPlans_Click;
            _navigationButtonServices.Click += NavigationButtonServices_Click;
            _navigationButtonSupport.Click += NavigationButtonSupport_Click;
            _btnConversionMinuteToTraffic.Click += BtnConversionMinuteToTraffic_Click;
            _btnConversionTrafficToMinute.Click += BtnConversionTrafficToMinute_Click;
        }

        /// <summary>
        /// Must remove the same set OnStart adds; otherwise each start/stop cycle would add another
        /// copy of every handler.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            _locationSpinner.ItemSelected -= LocationSpinner_ItemSelected;
            _topUpButton.Click -= TopUpButton_Click;
            _refreshButton.Click -= RefreshButton_Click;
            _navigationButtonPlans.Click -= NavigationButtonPlans_Click;
            _navigationButtonServices.Click -= NavigationButtonServices_Click;
            _navigationButtonSupport.Click -= NavigationButtonSupport_Click;
            _btnConversionMinuteToTraffic.Click -= BtnConversionMinuteToTraffic_Click;
            _btnConversionTrafficToMinute.Click -= BtnConversionTrafficToMinute_Click;
        }

        #region UI

        private void LocationSpinner_ItemSelected(object? sender, EventArgs<Models.MiddleApi.Shared.Content<Models.MiddleApi.ContentService.City>> e)
        {
            // Writing the selection back also raises the CurrentCity subscription, which passes
            // the same city to the spinner's SetSelection.
            ViewModel.CurrentCity = e.Value;
        }

        private void TopUpButton_Click(object? sender, EventArgs e)
        {
            Add<PaymentFragment>();
        }

        private async void RefreshButton_Click(object? sender, EventArgs e)
        {
            // While a refresh runs, AnimateRefreshIcon makes this button non-clickable until
            // IsRefreshing turns false.
            await ClickEventHandler.RunAsync(RefreshAsync);
        }

        private void NavigationButtonAccounts_Click(object? sender, EventArgs e)
        {
            // The only navigation here that uses Replace; the others use Add.
            Replace<AccountListFragment>();
        }

        private void NavigationButtonPlans_Click(object? sender, EventArgs e)
        {
            Add<UserPlanListFragment>();
        }

        private void NavigationButtonServices_Click(object? sender, EventArgs e)
        {
            Add<UserServiceListFragment>();
        }

        private void NavigationButtonSupport_Click(object? sender, EventArgs e)
        {
            Add<SupportFragment>();
        }

        /// <summary>
        /// Uses only the user's conversions whose Metadata.Mode is 1. If any of them has Enabled 0,
        /// an information dialog shows the first filtered entry's TextValue and nothing else
        /// happens. Otherwise, if any has Enabled 1, the choice dialog opens with the whole
        /// filtered list. A missing user, missing conversions or an empty filtered list does
        /// nothing.
        /// </summary>
        private void BtnConversionMinuteToTraffic_Click(object? sender, EventArgs eventArgs)
        {
            var resourceBalancesConversions = ViewModel?
                .User?
                .ResourceBalancesConversions?
                .Where(c => c.Metadata.Mode == 1)
                .ToList();

            if (resourceBalancesConversions != null)
            {
                // Example: filtered entries [A Enabled 1, B Enabled 0] show the dialog with A's
                // TextValue, because index 0 is used, not the disabled entry.
                if (resourceBalancesConversions.Where(c => c.Metadata.Enabled == 0).Count() > 0)
                {
                    DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.conversion_minute2traffic), resourceBalancesConversions[0].Metadata.TextValue, Activity.GetString(Resource.String.close), null);
                    return;
                }
            }

            if (resourceBalancesConversions != null)
            {
                if (resourceBalancesConversions.Where(c => c.Metadata.Enabled == 1).Count() > 0)
                {
                    ShowDialogConvertionUnit(Activity.GetString(Resource.String.conversion_minutesToTraffic), resourceBalancesConversions);
                }
            }
        }

        /// <summary>
        /// Mirror of the minute-to-traffic handler, using Metadata.Mode 2 and its own dialog
        /// titles; the same Enabled 0 and Enabled 1 rules apply.
        /// </summary>
        private void BtnConversionTrafficToMinute_Click(object? sender, EventArgs eventArgs)
        {
            var resourceBalancesConversions = ViewModel?
                .User?
                .ResourceBalancesConversions?
                .Where(c => c.Metadata.Mode == 2)
                .ToList();

            if (resourceBalancesConversions != null)
            {
                if (resourceBalancesConversions.Where(c => c.Metadata.Enabled == 0).Count() > 0)
                {
                    DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.conversion_traffic2minute), resourceBalancesConversions[0].Metadata.TextValue, Activity.GetString(Resource.String.close), null);
                    return;
                }
            }

            if (resourceBalancesConversions != null)
            {
                if (resourceBalancesConversions.Where(c => c.Metadata.Enabled == 1).Count() > 0)
                {
                    ShowDialogConvertionUnit(Activity.GetString(Resource.String.conversion_trafficToMinutes), resourceBalancesConversions);
                }
            }
        }

        /// <summary>
        /// Each slot handler passes its fixed index, so it acts on whatever PromoteButtons holds at
        /// click time, not on the list that drew the slot.
        /// </summary>
        private void PromoteButtom0_Click(object? sender, EventArgs eventArgs)
        {
            ClickEventHandler.Run(() =>
            {
                OpenPromoteButton(0);
            });
        }
        
        private void PromoteButtom1_Click(object? sender, EventArgs eventArgs)
        {
            ClickEventHandler.Run(() =>
            {
                OpenPromoteButton(1);
            });
        }

        private void PromoteButtom2_Click(object? sender, EventArgs eventArgs)
        {
            ClickEventHandler.Run(() =>
            {
                OpenPromoteButton(2);
            });
        }

        /// <summary>
        /// Reads the promote data again from the view model. A tariff takes precedence over a
        /// service, and an entry with neither only writes to the log.
        /// </summary>
        private void OpenPromoteButton(int index)
        {
            LogHelper.D(TAG, "OpenPromoteButton execute");
            // Any null link in the chain (view model, list, index out of range, metadata) gives
            // null, which IsMissing treats as missing.
            var promote = ViewModel?.PromoteButtons?.ElementAtOrDefault(index)?.Metadata?.Promote;
            if (promote.IsMissing())
            {
                LogHelper.D(TAG, "Promote is null");
                return;
            }

            if (promote.Tariff.IsPresent())
            {
                LogHelper.D(TAG, "Promote Change Tariff");
                // Hands the tariff and this fragment's PromoteChangeTariffAsync callback to
                // UserPlanFragment.ChangeTariff.
                UserPlanFragment.ChangeTariff(promote.Tariff, PromoteChangeTariffAsync);
                return;
            }

            if (promote.Service.IsPresent())
            {
                LogHelper.D(TAG, "Promote Change Service");
                // Hands the service, the value true and the PromoteSetServiceAsync callback to
                // UserServiceFragment.ChangeService.
                UserServiceFragment.ChangeService(promote.Service, true, PromoteSetServiceAsync);
                return;
            }
        }
        #endregion
        #region API

        /// <summary>
        /// Builds a custom dialog with one option button for each of the first two conversion
        /// entries; later entries get no button. Choosing an option runs the conversion with that
        /// entry's Mode and Value and then closes the dialog. Cancel only closes it.
        /// </summary>
        private void ShowDialogConvertionUnit(
            string title, List<Models.MiddleApi.Shared.Content<ResourceBalancesConversion>> resourceBalancesConversions)
        {
            View view = LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_conversion_unit, null);
            view.FindViewById<TextView>(Resource.Id.tvTitle)!.Text = title;
            AndroidX.AppCompat.Widget.AppCompatButton btnConversionUnit1 = view.FindViewById<AndroidX.AppCompat.Widget.AppCompatButton>(Resource.Id.btn_conversation_unit1)!;
            // Both option buttons start hidden and are shown only for entries that exist, so a
            // one-entry list shows a single option.
            btnConversionUnit1.Visibility = ViewStates.Gone;
            AndroidX.AppCompat.Widget.AppCompatButton btnConversionUnit2 = view.FindViewById<AndroidX.AppCompat.Widget.AppCompatButton>(Resource.Id.btn_conversation_unit2)!;
            btnConversionUnit2.Visibility = ViewStates.Gone;
            AndroidX.AppCompat.Widget.AppCompatButton btnCanceled = view.FindViewById<AndroidX.AppCompat.Widget.AppCompatButton>(Resource.Id.btnCanceled);


            if (resourceBalancesConversions.ElementAtOrDefault(0) != null)
            {
                btnConversionUnit1.Text = resourceBalancesConversions[0].Metadata.TextValue;
                btnConversionUnit1.Visibility = ViewStates.Visible;
            }
            if (resourceBalancesConversions.ElementAtOrDefault(1) != null)
            {
                btnConversionUnit2.Text = resourceBalancesConversions[1].Metadata.TextValue;
                btnConversionUnit2.Visibility = ViewStates.Visible;
            }

            // The dialog is created before the click handlers are attached because their closures
            // dismiss it.
            var dialogBuilder = new DialogBuilder().SetView(view);
            var dialog = dialogBuilder.Create();

            btnCanceled.Click += delegate (object? senderAlert, EventArgs args)
            {
                dialog?.Dismiss();
            };

            if (resourceBalancesConversions.ElementAtOrDefault(0) != null)
            {
                btnConversionUnit1.Click += async delegate (object? senderAlert, EventArgs args)
                {
                    // Dismiss waits until the conversion call, including its result dialog, has
                    // finished, so the choice dialog stays on screen meanwhile.
                    await ChangeBalanceConvertAsync(resourceBalancesConversions[0].Metadata.Mode, resourceBalancesConversions[0].Metadata.Value);
                    dialog?.Dismiss();
                };
            }

            if (resourceBalancesConversions.ElementAtOrDefault(1) != null)
            {
                btnConversionUnit2.Click += async delegate (object? senderAlert, EventArgs args)
                {
                    await ChangeBalanceConvertAsync(resourceBalancesConversions[1].Metadata.Mode, resourceBalancesConversions[1].Metadata.Value);
                    dialog?.Dismiss();
                };
            }

            dialog.Show();
        }
        
        /// <summary>
        /// Shows a progress dialog, asks the view model to convert, and on success offers a dialog
        /// whose button runs a refresh. An unauthorized failure restarts the activity. An
        /// ApiException shows its Failure reason. Any other exception shows nothing. The progress
        /// dialog is dismissed in every case.
        /// </summary>
        private async Task ChangeBalanceConvertAsync(int balancesConversionMode, int balancesConversionValue)
        {
            var progressDialog = AndroidUtilities.ShowProgressDialog();

            try
            {
                // Passes the default token, so this call is not tied to the fragment's
                // CancellationToken the way the other calls are.
                await ViewModel.ChangeBalanceConvertAsync(balancesConversionMode, balancesConversionValue, default);
                DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.change_balance_success), null, Activity.GetString(Resource.String.close), async delegate (object sender, EventArgs args)
                {
                    await RefreshAsync();
                });
            }
            catch (Exception ex) when (ex.IsUnauthorized())
            {
                Router.RestartActivity();
            }
            catch (ApiException ex)
            {
                // The message is null when the error body does not deserialize into a Failure.
                DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.error_with_sending_datat), ex.GetDeserializedContentOrDefault<Failure>()?.Reason, Activity.GetString(Resource.String.close), null);
            }
            catch
            {
            }
            finally
            {
                progressDialog!.Dismiss();
            }
        }

        /// <summary>
        /// Callback given to UserPlanFragment.ChangeTariff. It changes the tariff through the view
        /// model and shows a success dialog with no button text passed, or a failure dialog. The
        /// finally block dismisses the progress dialog and refreshes whatever the outcome.
        /// </summary>
        private async Task PromoteChangeTariffAsync(long tariffExternalId)
        {
            var progressDialog = AndroidUtilities.ShowProgressDialog();

            try
            {
                await ViewModel.TariffChangeAsync(tariffExternalId, CancellationToken);
                DialogBuilder.ShowDialogOneButtonOK(Activity.GetString(Resource.String.tp_change_dialog_title_success), Activity.GetString(Resource.String.tp_change_dialog_message_success), null, null);
            }
            catch (Exception ex) when (ex.IsUnauthorized())
            {
                Router.RestartActivity();
            }
            catch (ApiException ex)
            {
                var dialogBuilder = new DialogBuilder()
                        .SetTitle(Resource.String.tp_change_dialog_title_failure)
                        .EnablePositiveButton();

                // The reason from the error body is set as the message only when present;
                // otherwise the dialog shows the title alone.
                var content = ex.GetDeserializedContentOrDefault<Models.Failure>()?.Reason;
                if (content.IsPresent())
                {
                    dialogBuilder.SetMessage(content);
                }

                dialogBuilder.Show();
            }
            catch
            {
                // Exceptions that are neither unauthorized nor ApiException still get a failure
                // dialog, with the title only.
                new DialogBuilder()
                    .SetTitle(Resource.String.tp_change_dialog_title_failure)
                    .EnablePositiveButton()
                    .Show();
            }
            finally
            {
                progressDialog!.Dismiss();

                // Runs even after a restart or a failure, so the screen always reloads afterwards.
                await RefreshAsync();
            }
        }

        /// <summary>
        /// Callback given to UserServiceFragment.ChangeService. It sets the service state through
        /// the view model. Its hard-coded titles and messages choose their wording from state, so
        /// one text covers both enabling and disabling. The error handling mirrors
        /// PromoteChangeTariffAsync, and the method ends with a refresh.
        /// </summary>
        private async Task PromoteSetServiceAsync(long externalId, bool state)
        {
            var progressDialog = AndroidUtilities.ShowProgressDialog();
            try
            {
                await ViewModel.SetServiceAsync(externalId, state);
                new DialogBuilder()
                    .SetTitle("Заявка принята")
                    .SetMessage($"Услуга будет {(state ? "подключена" : "отключена")} в ближайшее время")
                    .EnablePositiveButton()
                    .Show();
            }
            catch (Exception ex) when (ex.IsUnauthorized())
            {
                Router.RestartActivity();
            }
            catch (ApiException ex)
            {
                var dialogBuilder = new DialogBuilder()
                        .SetTitle($"Ошибка при {(state ? "подключении" : "отключении")} услуги")
                        .EnablePositiveButton();

                var content = ex.GetDeserializedContentOrDefault<Failure>()?.Reason;
                if (content.IsPresent())
                {
                    dialogBuilder.SetMessage(content);
                }

                dialogBuilder.Show();
            }
            catch
            {
                new DialogBuilder()
                    .SetTitle($"Ошибка при {(state ? "подключении" : "отключении")} услуги")
                    .EnablePositiveButton()
                    .Show();
            }
            finally
            {
                progressDialog!.Dismiss();

                // Refreshes after success and failure alike.
                await RefreshAsync();
            }
        }

        #endregion

        #region Private
        /// <summary>
        /// Shared refresh used at creation, by the refresh button, after a successful conversion
        /// and after promotion actions. Any exception from the view model, cancellation included,
        /// restarts the activity.
        /// </summary>
        private async Task RefreshAsync()
        {
            try
            {
                await ViewModel.RefreshAsync(CancellationToken);
            }
            catch
            {
                Router.RestartActivity();
            }
        }

        /// <summary>
        /// Driven by IsRefreshing. Starting sets RepeatCount back to infinite, because the stop
        /// branch leaves it at 0. Stopping does not clear the animation; it only sets RepeatCount
        /// to 0 and makes the button clickable again.
        /// </summary>
        private void AnimateRefreshIcon(bool isRefreshing)
        {
            if (isRefreshing)
            {
                _refreshButton.Clickable = false;
                _refreshButtonIconAnimation.RepeatCount = Android.Views.Animations.Animation.Infinite;
                _refreshButtonIcon.StartAnimation(_refreshButtonIconAnimation);
            }
            else
            {
                _refreshButtonIconAnimation.RepeatCount = 0;
                _refreshButton.Clickable = true;
            }
        }

        /// <summary>
        /// Redraws the profile from one user. PrepaidPackages and ResourceBalances are each split
        /// by DisplayType into Circular, Line and Text groups. Each group gets a new adapter and is
        /// shown only when present, so a group that empties on a later refresh is hidden again.
        /// </summary>
        private void SetUser(User user)
        {
            _tpTextView.Text = user.Tariff;
            // Always formats with the invariant culture and two decimals, then adds the rouble
            // sign; for example 1234.5 becomes "1,234.50₽".
            _balanceTextView.Text = user.Balance.ToString("N2", CultureInfo.InvariantCulture) + "₽";
            // The timestamp is turned into device-local time, formatted with the project's
            // DateTimeFormat.Moscow pattern, and placed into the string resource's format
            // argument.
            string refreshTimestamp = user.RefreshTimestamp.ToLocalTime().ToString(DateTimeFormat.Moscow);
            _refreshTimestampTextView.Text = Activity.GetString(Resource.String.profileRefreshTimestampTextView, refreshTimestamp);

            // The placeholder depends only on PrepaidPackages; missing packages show it even when
            // resource balances exist.
            if (user.PrepaidPackages.AreMissing())
            {
                _indicatorsPlaceholder.Visibility = ViewStates.Visible;
            }
            else
            {
                _indicatorsPlaceholder.Visibility = ViewStates.Gone;
            }

            // Null when PrepaidPackages is null; packages use DisplayType directly, while resource
            // balances read it from Metadata.
            var packagesCircular = user
                .PrepaidPackages?
                .Where(x => x.DisplayType == Models.MiddleApi.AccountService.DisplayType.Circular)
                .ToList();

            var resourceBalancesCircularData = user.ResourceBalances?
                .Where(x => x.Metadata.DisplayType == Models.MiddleApi.AccountService.DisplayType.Circular)
                .ToList();

            if (packagesCircular.ArePresent())
            {
                var adapter = new PackagesProgressAdapter<CircularPackageProgressView>(Context, packagesCircular);
                // Circular indicators scroll horizontally with space decorations.
                _circularIndicatorsRecyclerView.SetAdapter(adapter, ItemDecorationType.Space, LinearLayoutOrientation.Horizontal);
                _circularIndicatorsRecyclerView.Visibility = ViewStates.Visible;
            }
            else
            {
                _circularIndicatorsRecyclerView.Visibility = ViewStates.Gone;
            }

            // With three or more circular items the list is measured again, passing the
            // MatchParent and WrapContent constants as measure specs.
            if (packagesCircular.ArePresent() && packagesCircular.Count >= 3)
            {
                _circularIndicatorsRecyclerView.Measure(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            }

            if (resourceBalancesCircularData.ArePresent())
            {
                var adapter = new ResourceBalancesProgressAdapter<CircularResourceBalanceProgressView>(Context, resourceBalancesCircularData);
                _circularRBIndicatorsRecyclerView.SetAdapter(adapter, ItemDecorationType.Space, LinearLayoutOrientation.Horizontal);
                _circularRBIndicatorsRecyclerView.Visibility = ViewStates.Visible;
            }
            else
            {
                _circularRBIndicatorsRecyclerView.Visibility = ViewStates.Gone;
            }

            // The same re-measure rule, applied to circular resource balances.
            if (resourceBalancesCircularData.ArePresent() && resourceBalancesCircularData.Count >= 3)
            {
                _circularRBIndicatorsRecyclerView.Measure(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            }



            // Line-type items go into vertical lists, unlike the horizontal circular ones.
            var packagesLinear = user.PrepaidPackages?.Where(x => x.DisplayType == Models.MiddleApi.AccountService.DisplayType.Line).ToList();

            if (packagesLinear.ArePresent())
            {
                var adapter = new PackagesProgressAdapter<LinearPackageProgressView>(Context, packagesLinear);
                _linearIndicatorsRecyclerView.SetAdapter(adapter, ItemDecorationType.Space, LinearLayoutOrientation.Vertical);
                _linearIndicatorsRecyclerView.Visibility = ViewStates.Visible;
            }
            else
            {
                _linearIndicatorsRecyclerView.Visibility = ViewStates.Gone;
            }

            var resourceBalancesLinearData = user.ResourceBalances?
                .Where(x => x.Metadata.DisplayType == Models.MiddleApi.AccountService.DisplayType.Line)
                .ToList();

            if (resourceBalancesLinearData.ArePresent())
            {
                var adapter = new ResourceBalancesProgressAdapter<LinearResourceBalanceProgressView>(Context, resourceBalancesLinearData);
                _linearRBIndicatorsRecyclerView.SetAdapter(adapter, ItemDecorationType.Space, LinearLayoutOrientation.Vertical);
                _linearRBIndicatorsRecyclerView.Visibility = ViewStates.Visible;
            }
            else
            {
                _linearRBIndicatorsRecyclerView.Visibility = ViewStates.Gone;
            }

            var packages = user.PrepaidPackages?
                .Where(x => x.DisplayType == Models.MiddleApi.AccountService.DisplayType.Text)
                .ToList();

            if (packages.ArePresent())
            {
                var adapter = new PackagesTextAdapter(Context, packages);
                // Text-type packages use line separators instead of spacing.
                _packagesRecyclerView.SetAdapter(adapter, ItemDecorationType.Line, LinearLayoutOrientation.Vertical);
                _packagesRecyclerView.Visibility = ViewStates.Visible;
            }
            else
            {
                _packagesRecyclerView.Visibility = ViewStates.Gone;
            }

            var resourceBalancesData = user.ResourceBalances?
                .Where(x => x.Metadata.DisplayType == Models.MiddleApi.AccountService.DisplayType.Text)
                .ToList();

            if (resourceBalancesData.ArePresent())
            {
                // Text-type resource balances go through PackagesAdapter, not PackagesTextAdapter.
                var adapter = new PackagesAdapter(Context, resourceBalancesData);
                _resourceBalancesRecyclerView.SetAdapter(adapter, ItemDecorationType.Line, LinearLayoutOrientation.Vertical);
                _resourceBalancesRecyclerView.Visibility = ViewStates.Visible;
            }
            else
            {
                _resourceBalancesRecyclerView.Visibility = ViewStates.Gone;
            }

            // Controls only the visibility of the conversion buttons; their click handlers filter
            // the conversions by Mode and Enabled when pressed.
            if (user.ResourceBalancesConversions.ArePresent())
            {
                _balanceConversionLayout.Visibility = ViewStates.Visible;

            }
            else
            {
                _balanceConversionLayout.Visibility = ViewStates.Gone;
            }
        }
        #endregion
    }
}
