/*
 * Implements ILocationService over the Play services fused location provider, reporting the device
 * position as a Coordinate and choosing the city nearest to it. The constructor creates the client
 * only when Play services are available and coarse location permission is already granted.
 * Otherwise _client stays null, and the async methods end in their catch blocks.
 * StartLocationUpdatesAsync registers this object as the location callback.
 * GetLastCityOrDefaultAsync builds on GetLastLocationOrDefaultAsync and falls back to the saved or
 * default city title when no location is known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Services
{
    public class GooglePlayLocationService : Android.Gms.Location.LocationCallback, ILocationService
    {
        /// <summary>
        /// Permission is checked only here, so a grant given later does not create a client for
        /// this instance.
        /// </summary>
        public GooglePlayLocationService()
        {
            _context = CrossCurrentActivity.Current.Activity;
            if (IsGooglePlayServicesAvailable() && IsPermissionGranted("android.permission.ACCESS_COARSE_LOCATION"))
            {
                _client = Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(_context);
            }
            else
            {
                Log.Error("org.example.accountapp", "GooglePlayLocationService: Denied");
            }
        }
        
        public async Task StartLocationUpdatesAsync()
        {
            // Atomically changes the flag from 0 to 1; a second caller sees 1 and returns, so
            // updates are requested at most once while the flag is set.
            if (Interlocked.CompareExchange(ref _locationUpdatesStarted, 1, 0) == 1)
            {
                return;
            }
            
            try
            {
                // Asks for updates every 10 seconds, no faster than every 5 seconds, at high
                // accuracy.
                var locationRequest = new Android.Gms.Location.LocationRequest()
                    .SetInterval(10 * 1000)
                    .SetFastestInterval(5 * 1000)
                    .SetPriority(Android.Gms.Location.LocationRequest.PriorityHighAccuracy);

                // A null client yields a null task, and awaiting it throws; the catch then logs it
                // and resets the flag.
                await _client?.RequestLocationUpdatesAsync(locationRequest, this, null);
            }
            catch (Exception e)
            {
                Log.Error("org.example.accountapp", "GooglePlayLocationService: " + e.Message);
                // Clears the flag so that a later call can try again.
                Interlocked.Exchange(ref _locationUpdatesStarted, 0);
            }
        }

        public async Task<Coordinate> GetLastLocationOrDefaultAsync()
        {
            try
            {
                // The last known location can be null, for example before any fix, and then this
                // method returns null.
                var lastLocation = await _client?.GetLastLocationAsync();

                await _client?.GetLocationAvailabilityAsync();
                
                if (lastLocation == null)
                {
                    return null;
                }
                
                return new Coordinate
                {
                    Latitude = lastLocation.Latitude,
                    Longitude = lastLocation.Longitude
                };
            }
            catch (Exception e)
            {
                Log.Error("org.example.accountapp", "GooglePlayLocationService: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Without a location, matches a city by title against Settings.City or City.Default, and a
        /// null list gives null. With a location, picks the city with the smallest sum of squared
        /// latitude and longitude differences, treating degrees as flat coordinates. For a position
        /// (10, 20), a city at (11, 20) scores 1 and one at (10, 22) scores 4, so the first wins.
        /// </summary>
        public async Task<Content<City>> GetLastCityOrDefaultAsync(List<Content<City>> cities)
        {
            var lastLocation = await GetLastLocationOrDefaultAsync();
            return lastLocation == null
                ? cities?.FirstOrDefault(x => x.Title == (Settings.City ?? City.Default))
                : cities
                    .OrderBy(x => Math.Pow(lastLocation.Latitude - x.Metadata.Coordinates.Latitude, 2) +
                                  Math.Pow(lastLocation.Longitude - x.Metadata.Coordinates.Longitude, 2)).FirstOrDefault();
        }

        #region LocationCallback

        public override void OnLocationResult(Android.Gms.Location.LocationResult? result)
        {
            base.OnLocationResult(result);
        }

        #endregion

        #region Functions

        private bool IsGooglePlayServicesAvailable() =>
            Android.Gms.Common.GoogleApiAvailability.Instance
                .IsGooglePlayServicesAvailable(_context) ==
            Android.Gms.Common.ConnectionResult.Success;

        private bool IsPermissionGranted(string permission) => ContextCompat.CheckSelfPermission(_context, permission) == Android.Content.PM.Permission.Granted;

        #endregion
        
        private readonly Context _context;
        private readonly Android.Gms.Location.FusedLocationProviderClient _client;
        /// <summary>
        /// Holds 0 or 1 and is changed only through Interlocked, so concurrent start calls see a
        /// consistent value.
        /// </summary>
        private int _locationUpdatesStarted;
    }
}
