/*
 * Maps in-app content links to fragments. MapRoute registers a pattern, a visibility rule and a
 * fragment factory. MatchRoute tries the registered routes in order, skips those not allowed for
 * the current user, and builds the fragment with a bundle taken from the link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.OS;
using Calvanix.LANNORIA.Mobile.Droid.Fragments;
using Calvanix.LANNORIA.Mobile.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public class Route
    {
        public Regex Regex { get; set; }
        public RouteAccessibility Accessibility { get; set; }
        public Func<Bundle, RoutableFragment> CreateFragment { get; set; }
    }
        
    public class Routes
    {
        private readonly string _username;
        private readonly List<Route> _routes = new List<Route>();
    
        public Routes(string username)
        {
            _username = username;
        }
    
        public Routes MapRoute<T>(string route, RouteAccessibility accessibility = RouteAccessibility.Always) where T : RoutableFragment, new() 
        {
            // The route text goes into the pattern as is, so any regex characters in it act as
            // pattern syntax. The optional groups capture a numeric id, a numeric externalId and a
            // type; e.g. for route "events", a link ending in events/42?externalId=7 yields id 42
            // and externalId 7.
            _routes.Add(new Route
            {
                Regex = new Regex("volnaapp://content/" + route + "(/(?<id>[0-9]+))?(\\?externalId=(?<externalId>[0-9]+))?(\\?type=(?<type>.+))?", RegexOptions.IgnoreCase),
                Accessibility = accessibility,
                CreateFragment = bundle => new T { Arguments = bundle },
            });

            return this;
        }
    
        public RoutableFragment MatchRoute(string route)
        {
            var requiredAccessibility = (_username.IsPresent() ? RouteAccessibility.UserOnly : RouteAccessibility.GuestOnly);
            
            // Routes marked Always are tried for everyone, and the first match in registration
            // order wins.
            foreach (var routeDescriptor in _routes.Where(x => x.Accessibility == RouteAccessibility.Always || x.Accessibility == requiredAccessibility))
            {
                var match = routeDescriptor.Regex.Match(route);
    
                if (!match.Success)
                    continue;

                // A route without an id (a list screen) opens with an empty bundle.
                if (!match.Groups["id"].Success)
                    return routeDescriptor.CreateFragment(CreateEmptyBundle(match));
                
                // The id group holds only digits, but a value beyond the range of long makes
                // long.Parse throw.
                var bundle = new BundleBuilder()
                    .PutLong("id", long.Parse(match.Groups["id"].Value))
                    .PutString("route", route);
    
                // An unmatched group gives an empty Value here.
                var externalId = match.Groups["externalId"].Value;
                
                if (externalId.IsPresent())
                    bundle.PutLong("externalId", long.Parse(externalId));
                
                var type = match.Groups["type"].Value;
                
                if (type.IsPresent())
                    bundle.PutString("type", type);
    
                // The BundleBuilder is converted to a Bundle through its implicit operator.
                return routeDescriptor.CreateFragment(bundle);
            }
    
            // Null when no allowed route matches the link.
            return null;
        }
    
        private static Bundle CreateEmptyBundle(Match match)
        {
            return new Bundle();
        }
    }
}
