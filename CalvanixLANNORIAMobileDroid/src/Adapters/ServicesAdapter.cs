/*
 * Shows services as rows in a RecyclerView and turns row interactions into three events. Each
 * holder is created once with its handlers attached. Bind later records the current
 * Content<Service> and picks the trailing control from the service's activation metadata and the
 * user's authorization state. Handlers read the holder's Service when they fire and do nothing
 * while it is still null, as it is before the first bind. The switch and the button form both
 * report a new on/off value through SwitchCheckedChange, while the placeholder shown to
 * unauthorized users raises DisabledSwitchClick.
 */
using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Android.Content;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Object = Java.Lang.Object;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class ServicesAdapter : RecyclerView.Adapter
    {
        public Context Context { get; }
        public List<Content<Service>> Items { get; }

        public override int ItemCount => Items.Count;

        public event EventHandler<EventArgs<Content<Service>>> ItemClick;
        public event EventHandler<EventArgs<Content<Service>, bool>> SwitchCheckedChange;
        public event EventHandler<EventArgs<Content<Service>>> DisabledSwitchClick;

        public ServicesAdapter(Context context, List<Content<Service>> items)
        {
            Context = context;
            Items = items;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (ServicePreviewViewHolder)holder;
            viewHolder.Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.itemview_service, parent, false);
            var viewHolder = ServicePreviewViewHolder.CreateFor(view);

            // Row taps go through ClickEventHandler.Run and pass the tapped view as sender, not
            // the adapter.
            view.Click += (sender, e) => ClickEventHandler.Run(() =>
            {
                if (viewHolder.Service == null) return;

                ItemClick?.Invoke(sender, new EventArgs<Content<Service>>
                {
                    Value = viewHolder.Service
                });
            });


            // Unlike the row and placeholder taps, this handler is not wrapped in
            // ClickEventHandler.Run; it forwards the new checked state as Value2.
            viewHolder.Switch.CheckedChange += (sender, e) =>
            {
                if (viewHolder.Service == null) return;
            
                SwitchCheckedChange?.Invoke(sender, new EventArgs<Content<Service>, bool>
                {
                    Value1 = viewHolder.Service,
                    Value2 = e.IsChecked
                });
            };
            
            // The button form reports through the same SwitchCheckedChange event as the switch and
            // takes the on/off value from its own event's Value, so subscribers need not tell the
            // two controls apart.
            viewHolder.Button.Click += (sender, e) =>
            {
                if (viewHolder.Service == null) return;
            
                SwitchCheckedChange?.Invoke(sender, new EventArgs<Content<Service>, bool>
                {
                    Value1 = viewHolder.Service,
                    Value2 = e.Value
                });                
            };
            
            // This view is visible only for a CanBeActivated service while the user is not
            // authorized; a tap raises DisabledSwitchClick with that service and changes no state.
            viewHolder.DisabledSwitch.Click += (sender, e) =>
            {
                ClickEventHandler.Run(() =>
                {
                    if (viewHolder.Service == null) return;

                    DisabledSwitchClick?.Invoke(sender, new EventArgs<Content<Service>>
                    {
                        Value = viewHolder.Service
                    });
                });
            };

            return viewHolder;
        }

        class ServicePreviewViewHolder : RecyclerView.ViewHolder
        {
            /// <summary>
            /// Null until the first Bind; every event handler checks it before raising anything.
            /// </summary>
            public Content<Service> Service { get; private set; }

            public TextView HeaderTextView { get; }
            public TextView SubheaderTextView { get; }
            public RecyclerView KeyFeaturesRecyclerView { get; }
            public ImageView DisclosureIndicator { get; }
            public SilentSwitch Switch { get; }
            public SilentSwitchAsButton Button { get; }
            public View DisabledSwitch { get; }

            /// <summary>
            /// Private, so holders are made through CreateFor.
            /// </summary>
            ServicePreviewViewHolder(View view) : base(view)
            {
                HeaderTextView = view.FindViewById<TextView>(Resource.Id.itemview_service_TextView_header);
                SubheaderTextView = view.FindViewById<TextView>(Resource.Id.itemview_service_TextView_subheader);
                KeyFeaturesRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.itemview_service_RecyclerView_keyFeatures);
                DisclosureIndicator = view.FindViewById<ImageView>(Resource.Id.itemview_service_ImageView_disclosureIndicator);
                Switch = view.FindViewById<SilentSwitch>(Resource.Id.itemview_service_Switch);
                Button = view.FindViewById<SilentSwitchAsButton>(Resource.Id.itemview_service_button);
                DisabledSwitch = view.FindViewById<View>(Resource.Id.itemview_service_view_disabled_switch);
            }

            public static ServicePreviewViewHolder CreateFor(View view) =>
                new ServicePreviewViewHolder(view);

            /// <summary>
            /// Picks at most one trailing control per row; the services list marks the service as
            /// non-activatable or always-on with a disclosure arrow, as off with a switch or a
            /// disabled switch, and as on with a switch.
            /// </summary>
            public void Bind(Content<Service> service)
            {
                // Stored first, so handlers that fire after this bind report this service rather
                // than one the holder showed earlier.
                Service = service;
                
                // A status that matches none of the branches shows no control.
                if (!service.Metadata.IsActivatable || service.Metadata.ActivationStatus == ActivationStatus.AlwaysOn)
                    UseDisclosureIndicator();
                else if (service.Metadata.ActivationStatus == ActivationStatus.CanBeActivated)
                {
                    // Authorization is checked at bind time, so a sign-in change shows only in
                    // rows bound afterwards. For example, a CanBeActivated service gets an
                    // unchecked switch, or the button form when IsButton is set, for an authorized
                    // user, and the disabled placeholder otherwise.
                    if (ServiceLocator.Instance.Get<IAuthorizationService>().IsAuthorized)
                        UseSwitch(false, service.Metadata.IsButton);
                    else
                        UseDisabledSwitch(service.Metadata.IsButton);
                }
                else if (service.Metadata.ActivationStatus == ActivationStatus.Activated)
                    UseSwitch(true, service.Metadata.IsButton);
                else
                    UseNothing();
                
                // When Metadata.Option is true, the title is passed into the
                // service_preview_adapter_options_text_wrap format string; otherwise it is shown
                // as is.
                HeaderTextView.Text = service.Metadata.Option ?
                    ItemView.Context.GetString(Resource.String.service_preview_adapter_options_text_wrap, service.Title) :
                    service.Title;

                // Only null hides the subheader; an empty description still makes it visible, with
                // no text.
                if (service.Metadata.ShortDescription != null)
                {
                    SubheaderTextView.Text = service.Metadata.ShortDescription;
                    SubheaderTextView.Visibility = ViewStates.Visible;
                }
                else SubheaderTextView.Visibility = ViewStates.Gone;

                // Every field is reset on each bind because holders are recycled. When no key
                // features are present, the nested list is hidden but keeps the adapter from its
                // last bind.
                if (service.Metadata.KeyFeatures.ArePresent())
                {
                    KeyFeaturesRecyclerView.SetAdapter(new KeyFeaturesAdapter(ItemView.Context, service.Metadata.KeyFeatures), ItemDecorationType.None, LinearLayoutOrientation.Vertical, null);
                    KeyFeaturesRecyclerView.Visibility = ViewStates.Visible;
                }
                else KeyFeaturesRecyclerView.Visibility = ViewStates.Gone;
            }

            /// <summary>
            /// Each Use method sets all four trailing controls, so whatever a recycled row showed
            /// before is cleared and at most one control stays visible.
            /// </summary>
            void UseDisclosureIndicator()
            {
                Switch.Visibility = ViewStates.Gone;
                Button.Visibility = ViewStates.Gone;
                DisabledSwitch.Visibility = ViewStates.Gone;
                DisclosureIndicator.Visibility = ViewStates.Visible;
            }

            void UseSwitch(bool @checked, bool isButton)
            {
                DisclosureIndicator.Visibility = ViewStates.Gone;
                DisabledSwitch.Visibility = ViewStates.Gone;

                if (isButton)
                {
                    Switch.Visibility = ViewStates.Gone;
                    Button.Visibility = ViewStates.Visible;
                    Button.SetSilently(@checked);
                }
                else
                {
                    Switch.Visibility = ViewStates.Visible;
                    Button.Visibility = ViewStates.Gone;
                    Switch.SetSilently(@checked);
                }
            }

            /// <summary>
            /// Hides every live control and shows only the placeholder view that
            /// DisabledSwitchClick listens on.
            /// </summary>
            void UseDisabledSwitch(bool isButton)
            {
                DisclosureIndicator.Visibility = ViewStates.Gone;
                Switch.Visibility = ViewStates.Gone;
                Button.Visibility = ViewStates.Gone;
                DisabledSwitch.Visibility = ViewStates.Visible;
            }

            void UseNothing()
            {
                DisclosureIndicator.Visibility = ViewStates.Gone;
                Switch.Visibility = ViewStates.Gone;
                Button.Visibility = ViewStates.Gone;
                DisabledSwitch.Visibility = ViewStates.Gone;
            }
        }

        static readonly string TAG = nameof(ServicesAdapter);
    }
}
