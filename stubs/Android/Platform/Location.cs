// Stand-in for Google Play services Location and Basement (Android.Gms.Location, Android.Gms.Common) and Android.Locations: Play services are present, but the device has no location fix, so the last location is null and updates never come.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) => Provider = provider;

        public string Provider { get; }
        public virtual double Latitude { get; set; }
        public virtual double Longitude { get; set; }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public virtual int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

namespace Android.Gms.Location
{
    using Location = Android.Locations.Location;

    public sealed class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;

        /// <summary>
        /// All three start at 0 in this stub, while Play services' LocationRequest starts at
        /// balanced power priority with an hour's interval.
        /// </summary>
        public long Interval { get; private set; }
        public long FastestInterval { get; private set; }
        public int Priority { get; private set; }

        public LocationRequest SetInterval(long millis) { Interval = millis; return this; }
        public LocationRequest SetFastestInterval(long millis) { FastestInterval = millis; return this; }
        public LocationRequest SetPriority(int priority) { Priority = priority; return this; }
    }

    public sealed class LocationResult : Java.Lang.Object
    {
        public IList<Location> Locations { get; } = new List<Location>();
    }

    public sealed class LocationAvailability : Java.Lang.Object
    {
        public bool IsLocationAvailable { get; internal set; }
    }

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result) { }
    }

    public class FusedLocationProviderClient : Java.Lang.Object
    {
        // Requests are accepted; with no fix the callback is never called.
        public Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, Looper looper) => Task.CompletedTask;

        public Task<Location> GetLastLocationAsync() => Task.FromResult<Location>(null);

        public Task<LocationAvailability> GetLocationAvailabilityAsync() => Task.FromResult(new LocationAvailability());
    }

    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }
}
