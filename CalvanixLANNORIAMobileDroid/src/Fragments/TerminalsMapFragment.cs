/*
 * Map of terminals that draws one marker per terminal, with an icon chosen by terminal type, and
 * lets the visible set be narrowed by type. OnMapReady builds the normal and pressed icon tables.
 * On each change to the view model's Markers it then rebuilds the per-type marker lists and
 * reapplies the last selected filter. ApplyFilter records the selection, shows its label from the
 * terminal_types array and toggles marker visibility. If markers are not built yet, it only
 * records the choice, which the Markers subscription applies later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.ViewModels;
using ReactiveUI;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
	public class TerminalsMapFragment : GoogleMapFragment<TerminalsViewModel, Terminal>
	{
		private string[] _typeSpinnerItems;

		private TerminalTypeIndex _selectedTypeIndex;

		private Dictionary<TerminalType, List<Marker>> _markersByType;

		private Dictionary<TerminalType, BitmapDescriptor> _iconsByType;
		
		private Dictionary<TerminalType, BitmapDescriptor> _activeIconsByType;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// ApplyFilter indexes these labels by the int value of TerminalTypeIndex, so the array
			// order must follow that enum.
			_typeSpinnerItems = Resources.GetStringArray(Resource.Array.terminal_types);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = base.OnCreateView(inflater, container, savedInstanceState);

			SetSupportActionBar(view, Resource.String.sidemenu_terminals);

			// The inherited type spinner is hidden, although ApplyFilter still writes its text.
			_typeSpinner.Visibility = ViewStates.Gone;

			return view;
		}

		public override void OnMapReady(GoogleMap map)
		{
			base.OnMapReady(map);
            
			// Only the two fee types get custom icons. Other types fall back to _defaultIcon or to
			// the base class icons.
			_iconsByType = new Dictionary<TerminalType, BitmapDescriptor>(3)
			{
				{ TerminalType.Surcharge, BitmapDescriptorFactory.FromResource(Resource.Drawable.marker) },
				{ TerminalType.SurchargeFree, BitmapDescriptorFactory.FromResource(Resource.Drawable.marker_cashless) }
			};

			_activeIconsByType = new Dictionary<TerminalType, BitmapDescriptor>(3)
			{
				{ TerminalType.Surcharge, BitmapDescriptorFactory.FromResource(Resource.Drawable.marker_pressed) },
				{ TerminalType.SurchargeFree, BitmapDescriptorFactory.FromResource(Resource.Drawable.marker_cashless_pressed) }
			};

			Subscriptions.Add(ViewModel.WhenAnyValue(x => x.Markers).Subscribe(markers =>
			{
				if (markers.AreMissing())
				{
					return;
				}

				// Example: two Surcharge terminals and one SurchargeFree terminal give a Surcharge
				// list of two markers and a SurchargeFree list of one. Each marker is added to the
				// map with its type's icon.
				_markersByType = markers.Values
					.GroupBy(x => x.Metadata.Type)
					.ToDictionary(x => x.Key, x => x
						.Select(y =>
						{
							var icon = _iconsByType.TryGetValue(y.Metadata.Type, out var markerIcon) ? markerIcon : _defaultIcon;

							return AddMarker(y.Metadata.Latitude, y.Metadata.Longitude, y.Id, icon);
						})
						.ToList());

				ApplyFilter(_selectedTypeIndex);
			}));
		}

		/// <summary>
		/// Relies on OnMapReady having filled _iconsByType before any icon is requested.
		/// </summary>
		protected override BitmapDescriptor GetIcon(Terminal terminal)
		{
			return _iconsByType.TryGetValue(terminal.Type, out var icon) ? icon : base.GetIcon(terminal);
		}

		protected override BitmapDescriptor GetActiveIcon(Terminal terminal)
		{
			return _activeIconsByType.TryGetValue(terminal.Type, out var icon) ? icon : base.GetActiveIcon(terminal);
		}

		protected void ApplyFilter(TerminalTypeIndex selectedTypeIndex)
		{
			_selectedTypeIndex = selectedTypeIndex;

			_typeSpinner.Text = _typeSpinnerItems[(int)_selectedTypeIndex];

			if (_markersByType == null)
			{
				return;
			}
			
			if (_selectedTypeIndex == TerminalTypeIndex.All)
			{
				foreach (var markers in _markersByType.Select(x => x.Value))
				{
					markers.ForEach(y => y.Visible = true);
				}

				return;
			}

			var allowedType = GetTypeByIndex(selectedTypeIndex);

			foreach (var type in _markersByType.Keys)
			{
				foreach (var marker in _markersByType[type])
				{
					// Markers of type None show only when the type is All. Other markers show when
					// allowedType has every flag bit of their type, so choosing Surcharge shows
					// Surcharge markers.
					marker.Visible = type == TerminalType.None
						? allowedType == TerminalType.All
						: allowedType.HasFlag(type);
				}
			}

			// A selected marker that the filter hid has its annotation cleared by passing null.
			if (_selectedMarker != null && !_selectedMarker.Visible)
			{
				UpdateMarkerAnnotation(null);
			}
		}

        /// <summary>
        /// Any index without a mapping becomes None.
        /// </summary>
        private TerminalType GetTypeByIndex(TerminalTypeIndex typeIndex) => typeIndex switch
        {
            TerminalTypeIndex.All => TerminalType.All,
            TerminalTypeIndex.Surcharge => TerminalType.Surcharge,
            TerminalTypeIndex.SurchargeFree => TerminalType.SurchargeFree,
            _ => TerminalType.None
        };
    }
}
