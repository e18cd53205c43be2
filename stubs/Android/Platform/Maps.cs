// Stand-in for Google Play services Maps (Xamarin.GooglePlayServices.Maps: Android.Gms.Maps and .Model): a map that keeps its markers and camera, hands itself to OnMapReady and raises clicks when asked; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            // Both values are stored as given in this stub, unlike the Maps SDK's LatLng, which
            // clamps latitude to -90..90 and wraps longitude into -180..180.
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => $"lat/lng: ({Latitude},{Longitude})";
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId) => ResourceId = resourceId;

        public int ResourceId { get; }
    }

    public sealed class BitmapDescriptorFactory : Java.Lang.Object
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }
        public float Zoom { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private LatLng _target = new LatLng(0, 0);
            private float _zoom;

            public Builder Target(LatLng location) { _target = location; return this; }
            public Builder Zoom(float zoom) { _zoom = zoom; return this; }
            public CameraPosition Build() => new CameraPosition(_target, _zoom);
        }
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position { get; private set; }
        internal BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor iconDescriptor) { Icon = iconDescriptor; return this; }
    }

    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.Position;
            Icon = options.Icon;
        }

        public LatLng Position { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public BitmapDescriptor Icon { get; private set; }

        public void SetIcon(BitmapDescriptor iconDescriptor) => Icon = iconDescriptor;
    }
}

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback : IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(Func<CameraPosition, CameraPosition> apply) => Apply = apply;

        internal Func<CameraPosition, CameraPosition> Apply { get; }
    }

    public sealed class CameraUpdateFactory : Java.Lang.Object
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(_ => cameraPosition);

        // Pixels cannot be turned into degrees without a drawn map, so a scroll leaves the camera where it is.
        public static CameraUpdate ScrollBy(float xPixel, float yPixel) => new CameraUpdate(current => current);
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool MapToolbarEnabled { get; set; } = true;
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;

        private readonly List<Marker> _markers = new List<Marker>();

        public int MapType { get; set; } = MapTypeNormal;
        public UiSettings UiSettings { get; } = new UiSettings();
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2f);
        public IReadOnlyList<Marker> Markers => _markers;

        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<MapClickEventArgs> MapClick;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            _markers.Add(marker);
            return marker;
        }

        public void MoveCamera(CameraUpdate update) => CameraPosition = update.Apply(CameraPosition);

        public void AnimateCamera(CameraUpdate update, int durationMs, ICancelableCallback callback)
        {
            // The camera jumps at once and OnFinish runs before this returns, whatever durationMs
            // is; the Maps SDK animates over that time and reports OnFinish or OnCancel
            // afterwards.
            MoveCamera(update);
            callback?.OnFinish();
        }

        /// <summary>A tap on a visible marker.</summary>
        public bool ClickMarker(Marker marker)
        {
            if (!marker.Visible)
                return false;
            var args = new MarkerClickEventArgs(true, marker);
            MarkerClick?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>A tap on the map away from any marker.</summary>
        public void ClickMap(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));

        public interface ICancelableCallback : IJavaObject
        {
            void OnCancel();
            void OnFinish();
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker)
            {
                Handled = handled;
                Marker = marker;
            }

            public bool Handled { get; set; }
            public Marker Marker { get; }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point) => Point = point;

            public LatLng Point { get; }
        }
    }

    public class MapView : FrameLayout
    {
        public MapView(Context context) : base(context) { }
        public MapView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The map this view shows; it exists from OnCreate on.</summary>
        public GoogleMap Map { get; private set; }

        public void OnCreate(Bundle savedInstanceState) => Map = new GoogleMap();

        // The map is handed over later, from the main loop, as on a phone.
        public virtual void GetMapAsync(IOnMapReadyCallback callback) =>
            new Handler(Looper.MainLooper).Post(() => callback.OnMapReady(Map ??= new GoogleMap()));

        /// <summary>
        /// These lifecycle calls do nothing in this stub, while the Maps SDK's MapView needs them
        /// forwarded to start, pause and release its map.
        /// </summary>
        public void OnStart() { }
        public void OnResume() { }
        public void OnPause() { }
        public void OnStop() { }
        public void OnLowMemory() { }
        public void OnDestroy() { }
    }
}
