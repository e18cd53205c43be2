/*
 * Shows a Google map of the current city with content markers, plus a bottom sheet that describes
 * the marker the user tapped. OnCreateView builds the views and asks the MapView for its map.
 * OnMapReady then wires up the city subscription, the marker and map clicks, and the sheet
 * callback, and it loads the default icons, so the camera and marker helpers work only after it
 * has run. Every selection goes through UpdateMarkerAnnotation, which swaps icons, fills the sheet
 * and sets the sheet's state. Sheet state changes then shift the camera, toggle content scrolling
 * through OnTouch and scale the floating button. Subclasses add markers whose ids must be keys of
 * ViewModel.Markers, and they may override the icon choice.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.FloatingActionButton;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    /// <summary>
    /// Base map screen for any MapViewModel. OnMapReady, UpdateMarkerAnnotation, GetIcon and
    /// GetActiveIcon are virtual, so subclasses can extend the map setup and the marker styling.
    /// </summary>
    public class GoogleMapFragment<TViewModel, TMetadata> : RoutableFragment<TViewModel>, IOnMapReadyCallback, View.IOnTouchListener
        where TViewModel : MapViewModel<TMetadata>, new()
        where TMetadata : new()
    {
        #region Public methods

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Starts loading the view model's data once per fragment creation, before any view
            // exists. Results reach the UI through the subscriptions made in OnCreateView and
            // OnMapReady.
            await ViewModel.RefreshAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_map_google, container, false);

            _citySpinner = view.FindViewById<TextView>(Resource.Id.citySpinner);
            // Shows the stored city name at once, before the view model's CurrentCity is observed
            // in OnMapReady.
            _citySpinner.Text = Settings.City;
            _typeSpinner = view.FindViewById<TextView>(Resource.Id.typeSpinner);

            _bottomSheet = view.FindViewById<LinearLayout>(Resource.Id.bottomSheet);
            // The touch listener is this fragment's OnTouch, which decides whether the sheet
            // content may scroll.
            _bottomSheet.SetOnTouchListener(this);

            _bottomSheetBehavior = BottomSheetBehavior.From(_bottomSheet);
            // The sheet starts hidden and appears only when a marker is selected.
            _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;

            // Converts 184 dp to pixels. At DensityDpi 480 this gives 184 * 480 / 160 = 552 px, so
            // an expand or collapse scrolls the map by 276 px.
            _bottomSheetOffset = 184f * (int)Context.Resources.DisplayMetrics.DensityDpi / 160;
            _bottomSheetScrollView = _bottomSheet.FindViewById<AndroidX.Core.Widget.NestedScrollView>(Resource.Id.bottomSheetScrollView);
            _markerTitle = _bottomSheet.FindViewById<TextView>(Resource.Id.markerTitle);
            _markerDescription = _bottomSheet.FindViewById<SpannableTextView>(Resource.Id.markerDescription);

            _floatingActionButton = view.FindViewById<FloatingActionButton>(Resource.Id.floatingActionButton);

            _mapView = view.FindViewById<MapView>(Resource.Id.mapView);
            // MapView needs every lifecycle call forwarded by hand; this and the
            // OnStart/OnResume/OnPause/OnStop/OnLowMemory/OnDestroyView overrides below do that.
            _mapView.OnCreate(savedInstanceState);
            // The map arrives asynchronously in OnMapReady; until then _map is null.
            _mapView.GetMapAsync(this);

            // These subscriptions live in the base class's Subscriptions list and are disposed
            // there in OnDestroy, not in OnDestroyView.
            Subscriptions.Add(ViewModel.SubscribeOnExceptionThrown());

            View refreshLayout = view.FindViewById<View>(Resource.Id.refreshLayout);
            Subscriptions.Add(ViewModel.SubscribeOnRefresh(refreshLayout));

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            _mapView.OnStart();

            // Handlers are attached while the fragment is started and removed in OnStop, so each
            // start attaches them exactly once.
            _citySpinner.Click += CitySpinner_Click;
            _floatingActionButton.Click += FloatingActionButton_Click;
            _bottomSheet.Click += BottomSheet_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _mapView.OnStop();

            _citySpinner.Click -= CitySpinner_Click;
            _floatingActionButton.Click -= FloatingActionButton_Click;
            _bottomSheet.Click -= BottomSheet_Click;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _mapView.OnDestroy();
        }

        public override void OnResume()
        {
            base.OnResume();
            _mapView.OnResume();
        }

        public override void OnPause()
        {
            base.OnPause();
            _mapView.OnPause();
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            _mapView.OnLowMemory();
        }

        public virtual void OnMapReady(GoogleMap map)
        {
            _map = map;
            _map.MapType = GoogleMap.MapTypeNormal;
            // The map's own toolbar is turned off; the floating button offers the open-in-maps
            // action instead.
            _map.UiSettings.MapToolbarEnabled = false;

            Subscriptions.Add
            (
                ViewModel.WhenAnyValue(x => x.CurrentCity).Subscribe(city =>
                {
                    // A null city is skipped, leaving the label, the camera and the selection as
                    // they were.
                    if (city != null)
                    {
                        _citySpinner.Text = city.Title;

                        if (city.Metadata.Coordinates != null)
                        {
                            // MoveCamera never zooms out, so 12.5 is only a minimum. If the map is
                            // already at zoom 14, it stays at 14.
                            MoveCamera(city.Metadata.Coordinates.Latitude, city.Metadata.Coordinates.Longitude, 12.5f);
                        }

                        // A city change clears any marker selection and hides the sheet.
                        UpdateMarkerAnnotation(null);
                    }
                })
            );

            // Records the sheet's current (hidden) state before the callback is registered, so the
            // first transition compares against a real value.
            _bottomSheetBehaviorPreviousState = _bottomSheetBehavior.State;
            _bottomSheetBehavior.SetBottomSheetCallback(new BottomSheetCallback(OnSlide, OnStateChanged));

            // Tapping a marker selects it; tapping the map elsewhere clears the selection.
            _map.MarkerClick += (s, e) => UpdateMarkerAnnotation(e.Marker);
            _map.MapClick += (s, e) => UpdateMarkerAnnotation(null);

            // The icons are created only here, so markers added earlier would get a null default
            // icon.
            _defaultIcon = BitmapDescriptorFactory.FromResource(Resource.Drawable.marker_default);
            _defaultActiveIcon = BitmapDescriptorFactory.FromResource(Resource.Drawable.marker_default_active);
        }

        #endregion

        #region Private methods

        private void CitySpinner_Click(object sender, EventArgs e)
        {
            List<Content<City>> cities = ViewModel.Cities;

            // Without cities, the click does nothing.
            if (cities.AreMissing())
            {
                return;
            }

            string[] items = cities.Select(x => x.Title).ToArray();

            // If no title matches, this is -1 and the dialog opens with no item checked; any pick
            // is then applied.
            int checkedItem = cities.FindIndex(x => x.Title == ViewModel.CurrentCity.Title);

            ClickEventHandler.Run(delegate
            {
                ShowSingleChoiceDialog(Resource.String.title_city, items, checkedItem, selectedItem =>
                {
                    // Picking the already-current city leaves CurrentCity untouched, so the camera
                    // and the selection are not reset.
                    if (checkedItem == selectedItem)
                    {
                        return;
                    }

                    ViewModel.CurrentCity = cities[selectedItem];
                });
            }, false, false);
        }

        private void FloatingActionButton_Click(object sender, EventArgs e)
        {
            ClickEventHandler.Run(() =>
            {
                if (_selectedMarker != null)
                {
                    // Builds the geo URI with invariant formatting, so the decimal separator is
                    // always a dot. In a comma-decimal culture, 12.5 would otherwise print as
                    // "12,5" and clash with the comma between the coordinates.
                    Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(FormattableString.Invariant($"geo:{_selectedMarker.Position.Latitude},{_selectedMarker.Position.Longitude}")));
                    Context.StartActivity(intent);
                }
            }, false, false);
        }

        private void BottomSheet_Click(object sender, EventArgs e)
        {
            ClickEventHandler.Run(() =>
            {
                if (_bottomSheetBehavior.State == BottomSheetBehavior.StateCollapsed)
                {
                    _bottomSheetBehavior.State = BottomSheetBehavior.StateExpanded;
                }
            }, false, false);
        }

        protected void AnimateCamera(double latitude, double longitude, float zoom)
        {
            // Animates over 600 ms. The zoom is the larger of the current and requested values: at
            // current 16 and requested 15 it stays 16, and at current 12.5 it rises to 15.
            _map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition.Builder().Target(new LatLng(latitude, longitude)).Zoom(Math.Max(_map.CameraPosition.Zoom, zoom)).Build()), 600, null);
        }

        protected void MoveCamera(double latitude, double longitude, float zoom)
        {
            _map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition.Builder().Target(new LatLng(latitude, longitude)).Zoom(Math.Max(_map.CameraPosition.Zoom, zoom)).Build()));
        }

        protected Marker AddMarker(double latitude, double longitude, long id, BitmapDescriptor icon)
        {
            // A null icon falls back to the default icon. The id is stored in the tag and read
            // back with GetTag<long>() to look up the marker's content in ViewModel.Markers.
            Marker marker = _map.AddMarker(new MarkerOptions().SetPosition(new LatLng(latitude, longitude)).SetIcon(icon ?? _defaultIcon));
            marker.Tag = new JavaObject<long> { Value = id };
            return marker;
        }

        protected void ShowSingleChoiceDialog(int titleId, string[] items, int checkedItem, Action<int> handler)
        {
            // The handler gets the index of the picked item, and the dialog then closes, so one
            // tap both chooses and dismisses.
            void action(object _, DialogClickEventArgs args) { handler(args.Which); (_ as AlertDialog)?.Dismiss(); }
            new AlertDialog.Builder(Activity, Resource.Style.AppTheme_Dialog).SetTitle(titleId).SetSingleChoiceItems(items, checkedItem, action).SetNegativeButton("Отмена", (_, __) => { }).Show();
        }

        protected virtual void UpdateMarkerAnnotation(Marker marker)
        {
            // Restores the normal icon on the previously selected marker before another one is
            // highlighted.
            if (_selectedMarker != null)
            {
                Content<TMetadata> content = ViewModel.Markers[_selectedMarker.GetTag<long>()];
                BitmapDescriptor icon = GetIcon(content.Metadata);
                _selectedMarker.SetIcon(icon);
            }

            if (marker != null)
            {
                Content<TMetadata> content = ViewModel.Markers[marker.GetTag<long>()];
                BitmapDescriptor activeIcon = GetActiveIcon(content.Metadata);
                marker.SetIcon(activeIcon);
            }

            // Set before the sheet's state changes below. Hiding the sheet makes OnStateChanged
            // call this method again with null, and that call then finds no marker left to
            // restore.
            _selectedMarker = marker;

            if (marker == null)
            {
                _markerTitle.Text = string.Empty;
                _markerDescription.Text = string.Empty;

                _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;
            }
            else
            {
                // Scrolls the sheet content back to the top, so a new description does not open at
                // the old scroll position.
                _bottomSheetScrollView.FullScroll(Android.Views.FocusSearchDirection.Up);
                // The sheet opens collapsed, and a tap on it (BottomSheet_Click) expands it.
                _bottomSheetBehavior.State = BottomSheetBehavior.StateCollapsed;

                // Centres the tapped marker and zooms in to at least 15.
                AnimateCamera(marker.Position.Latitude, marker.Position.Longitude, 15f);

                Content<TMetadata> content = ViewModel.Markers[marker.GetTag<long>()];

                _markerTitle.Text = content.Title;
                _markerDescription.Text = content.Description;
            }
        }

        protected virtual BitmapDescriptor GetIcon(TMetadata metadata)
        {
            return _defaultIcon;
        }

        protected virtual BitmapDescriptor GetActiveIcon(TMetadata metadata)
        {
            return _defaultActiveIcon;
        }

        #endregion

        #region Callback methods

        protected void OnSlide(View bottomSheet, float slideOffset)
        {
            // While the sheet moves between collapsed (0) and hidden (-1), the offset is negative,
            // and the button shrinks with it. At -0.25 it is drawn at scale 0.75, and it vanishes
            // when the sheet is hidden.
            if (slideOffset < 0)
            {
                _floatingActionButton.Animate().ScaleX(1f + slideOffset).ScaleY(1f + slideOffset).SetDuration(0).Start();
            }
        }

        protected void OnStateChanged(View bottomSheet, int newState)
        {
            switch (newState)
            {
                case BottomSheetBehavior.StateHidden:
                    // A sheet swiped away by the user also clears the selection and restores the
                    // marker's icon.
                    UpdateMarkerAnnotation(null);

                    _bottomSheetScrollViewEnabled = false;
                    _bottomSheetBehaviorPreviousState = newState;
                    break;
                case BottomSheetBehavior.StateCollapsed:
                    // The map is shifted back only when coming from expanded, so going from hidden
                    // to collapsed does not move the camera.
                    if (_bottomSheetBehaviorPreviousState == BottomSheetBehavior.StateExpanded)
                    {
                        _map.AnimateCamera(CameraUpdateFactory.ScrollBy(0, -_bottomSheetOffset / 2), 600, null);
                    }

                    _bottomSheetScrollViewEnabled = false;
                    _bottomSheetBehaviorPreviousState = newState;
                    break;
                case BottomSheetBehavior.StateExpanded:
                    // The map is shifted only on a collapsed-to-expanded change, mirroring the
                    // collapse case so the two shifts cancel out.
                    if (_bottomSheetBehaviorPreviousState == BottomSheetBehavior.StateCollapsed)
                    {
                        _map.AnimateCamera(CameraUpdateFactory.ScrollBy(0, _bottomSheetOffset / 2), 600, null);
                    }

                    _bottomSheetScrollViewEnabled = true;
                    _bottomSheetBehaviorPreviousState = newState;
                    break;
            }
        }

        /// <summary>
        /// Returning true consumes the touch, so the sheet's content only scrolls while the sheet
        /// is expanded; a collapsed sheet lets the tap through, so that its click expands it.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            return !_bottomSheetScrollViewEnabled && _bottomSheetBehavior.State != BottomSheetBehavior.StateCollapsed;
        }

        #endregion

        #region Classes

        /// <summary>
        /// Adapts the two delegates to the library's abstract callback class, so the fragment's own
        /// methods receive slide and state events.
        /// </summary>
        private class BottomSheetCallback : BottomSheetBehavior.BottomSheetCallback
        {
            private Action<View, float> _onSlide;
            private Action<View, int> _onStateChanged;

            public BottomSheetCallback(Action<View, float> onSlide, Action<View, int> onStateChanged)
            {
                _onSlide = onSlide;
                _onStateChanged = onStateChanged;
            }

            public override void OnSlide(View bottomSheet, float slideOffset)
            {
                _onSlide(bottomSheet, slideOffset);
            }

            public override void OnStateChanged(View bottomSheet, int newState)
            {
                _onStateChanged(bottomSheet, newState);
            }
        }

        #endregion

        #region Variables

        protected BitmapDescriptor _defaultIcon;
        protected BitmapDescriptor _defaultActiveIcon;

        protected MapView _mapView;
        protected GoogleMap _map;
        protected TextView _citySpinner;
        protected TextView _typeSpinner;
        protected LinearLayout _bottomSheet;
        protected BottomSheetBehavior _bottomSheetBehavior;
        protected AndroidX.Core.Widget.NestedScrollView _bottomSheetScrollView;
        /// <summary>
        /// Is true only while the sheet is expanded; OnTouch reads it.
        /// </summary>
        protected bool _bottomSheetScrollViewEnabled;
        protected FloatingActionButton _floatingActionButton;
        protected TextView _markerTitle;
        protected SpannableTextView _markerDescription;

        /// <summary>
        /// The marker currently highlighted with its active icon, or null when nothing is selected.
        /// </summary>
        protected Marker _selectedMarker;

        /// <summary>
        /// <see cref="BottomSheetBehavior"/> предыдущее состояние.
        /// </summary>
        private int _bottomSheetBehaviorPreviousState;

        /// <summary>
        /// Смещение <see cref="BottomSheetBehavior"/> на карте при раскрытии. В случае раскрытия, карта будет смещена вверх на половину этого значения. В случае сворачивания - вниз.
        /// </summary>
        private float _bottomSheetOffset;

        #endregion
    }
}
