/*
 * Shows retail stores as map pins and lets the user narrow them by store kind through a
 * single-choice dialog. An optional "type" argument picks the starting filter in OnCreate, and the
 * spinner label is set from it once the view exists. When the map is ready, pin icons are prepared
 * and the view model's Markers are watched; each new set is regrouped by kind into markers and the
 * current filter is applied again. ApplyFilter is the one place that changes the selection, and it
 * only toggles marker visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class RetailStoresMapFragment : GoogleMapFragment<StoresViewModel, Store>
    {
        /// <summary>
        /// Labels for the type picker; the code indexes this array by casting StoreTypeIndex to
        /// int, so the resource order must match the enum order.
        /// </summary>
        private string[] _typeSpinnerItems;
        private StoreTypeIndex _selectedTypeIndex;
        /// <summary>
        /// Null until the first non-empty Markers value arrives; ApplyFilter checks for this before
        /// touching markers.
        /// </summary>
        private Dictionary<StoreType, List<Marker>> _markersByType;
        private Dictionary<StoreType, BitmapDescriptor> _iconsByType;
        private Dictionary<StoreType, BitmapDescriptor> _activeIconsByType;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _typeSpinnerItems = Resources.GetStringArray(Resource.Array.StoreTypesMap);

            // When the argument is absent or not one of the three known values, _selectedTypeIndex
            // keeps its default enum value.
            var type = Arguments.GetString("type");

            if (type.IsMissing())
            {
                return;
            }

            switch (type)
            {
                case "point":
                    _selectedTypeIndex = StoreTypeIndex.PartnerStore;
                    break;
                case "salon":
                    _selectedTypeIndex = StoreTypeIndex.MiniStore;
                    break;
                case "center":
                    _selectedTypeIndex = StoreTypeIndex.Store;
                    break;
                default:
                    break;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            SetSupportActionBar(view, Resource.String.RetailStores);

            // The label must be set here rather than in OnCreate, because _typeSpinner only exists
            // after the base view is created.
            _typeSpinner.Text = _typeSpinnerItems[(int)_selectedTypeIndex];

            _typeSpinner.Click += (s, e) => ClickEventHandler.Run(() =>
                ShowSingleChoiceDialog(
                    Resource.String.Type,
                    _typeSpinnerItems,
                    (int)_selectedTypeIndex,
                    result =>
                    {
                        var selectedTypeIndex = (StoreTypeIndex)result;

                        // Choosing the entry that is already selected changes nothing, so the
                        // filter is not rerun.
                        if (selectedTypeIndex == _selectedTypeIndex)
                        {
                            return;
                        }

                        ApplyFilter(selectedTypeIndex);
                    }));

            return view;
        }

        public override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            _iconsByType = new Dictionary<StoreType, BitmapDescriptor>(3)
            {
                [StoreType.PartnerStore] = BitmapDescriptorFactory.FromResource(Resource.Drawable.ip_map_pin_small),
                [StoreType.MiniStore] = BitmapDescriptorFactory.FromResource(Resource.Drawable.salon_map_pin_small),
                [StoreType.Store] = BitmapDescriptorFactory.FromResource(Resource.Drawable.center_map_pin_small)
            };

            _activeIconsByType = new Dictionary<StoreType, BitmapDescriptor>(3)
            {
                [StoreType.PartnerStore] = BitmapDescriptorFactory.FromResource(Resource.Drawable.ip_map_pin_small_active),
                [StoreType.MiniStore] = BitmapDescriptorFactory.FromResource(Resource.Drawable.salon_map_pin_small_active),
                [StoreType.Store] = BitmapDescriptorFactory.FromResource(Resource.Drawable.center_map_pin_small_active)
            };

            // Each Markers value rebuilds the per-kind grouping, so filtering always works on the
            // latest set of added map markers.
            var disposable = ViewModel
                .WhenAnyValue(x => x.Markers)
                .Subscribe(markers =>
                {
                    if (markers.AreMissing())
                    {
                        return;
                    }

                    _markersByType = markers.Values
                        .GroupBy(x => x.Metadata.Type)
                        .ToDictionary(
                            x => x.Key,
                            x => x
                                .Select(y => AddMarker(
                                    y.Metadata.Latitude,
                                    y.Metadata.Longitude,
                                    y.Id,
                                    _iconsByType.TryGetValue(y.Metadata.Type, out var iconByType) ? iconByType : _defaultIcon)
                                ).ToList());

                    // Reapplies the stored selection so freshly added markers respect a filter the
                    // user picked before data arrived.
                    ApplyFilter(_selectedTypeIndex);
                });

            // Kept in Subscriptions, not a local field, so the subscription can be released along
            // with the fragment's others.
            Subscriptions.Add(disposable);
        }

        protected override BitmapDescriptor GetIcon(Store store)
        {
            // Falls back to the base icon for kinds not mapped above, matching the fallback used
            // when markers are first added.
            return _iconsByType.TryGetValue(store.Type, out var icon) ? icon : base.GetIcon(store);
        }

        protected override BitmapDescriptor GetActiveIcon(Store store)
        {
            return _activeIconsByType.TryGetValue(store.Type, out var icon) ? icon : base.GetActiveIcon(store);
        }

        /// <summary>
        /// Stores the choice and updates the label before the null check, so a selection made
        /// before markers load still takes effect later.
        /// </summary>
        protected void ApplyFilter(StoreTypeIndex selectedTypeIndex)
        {
            _selectedTypeIndex = selectedTypeIndex;

            _typeSpinner.Text = _typeSpinnerItems[(int)_selectedTypeIndex];

            if (_markersByType == null)
            {
                return;
            }

            // The All choice skips flag checks and simply shows every marker in every group.
            if (_selectedTypeIndex == StoreTypeIndex.All)
            {
                foreach (var marker in _markersByType.SelectMany(x => x.Value))
                {
                    marker.Visible = true;
                }

                return;
            }

            // Example: MiniStore gives StoreType.MiniStore, so only the MiniStore group stays
            // visible; the None group is hidden because the type is not StoreType.Store.
            var type = GetTypeByIndex(selectedTypeIndex);

            // Markers with no known kind (StoreType.None) are shown only under the main-store
            // filter. Other kinds are shown when the selected type has their flag set, so a
            // combined flag would show several kinds at once.
            foreach (var pairKey in _markersByType.Keys)
            {
                foreach (var marker in _markersByType[pairKey])
                {
                    marker.Visible = pairKey == StoreType.None
                        ? type == StoreType.Store
                        : type.HasFlag(pairKey);
                }
            }

            // A selected marker that the filter just hid would leave a stale annotation, so the
            // annotation is cleared.
            if (_selectedMarker != null && !_selectedMarker.Visible)
            {
                UpdateMarkerAnnotation(null);
            }
        }

        private StoreType GetTypeByIndex(StoreTypeIndex typeIndex)
        {
            switch (typeIndex)
            {
                case StoreTypeIndex.All:
                    // Combines every kind so that HasFlag would match all groups, though
                    // ApplyFilter handles All before calling this.
                    return StoreType.None
                        | StoreType.PartnerStore
                        | StoreType.MiniStore
                        | StoreType.Store;
                case StoreTypeIndex.PartnerStore:
                    return StoreType.PartnerStore;
                case StoreTypeIndex.MiniStore:
                    return StoreType.MiniStore;
                case StoreTypeIndex.Store:
                    return StoreType.Store;
                default:
                    return StoreType.None;
            }
        }
    }
}
