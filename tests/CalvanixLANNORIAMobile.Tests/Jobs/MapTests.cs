/*
 * Drives the store, terminal and coverage maps through the command host and reads each result from
 * the screen text it returns. Marker lines list coordinates in order, and "row mapView n" picks
 * the n-th listed marker, so each index here follows the marker order asserted just before it. A
 * type choice narrows the marker list, a city choice moves the camera, and the city carries over
 * to the next map. Dispose turns the network back on after every test because one test switches it
 * off.
 */
using System;
using System.Linq;
using Android.Views;
using Calvanix.LANNORIA.Mobile.Helpers;
using Engine;
using Google.Android.Material.BottomSheet;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    /// <summary>
    /// Joins the collection declared with parallelization off, since every test drives the one
    /// shared static app.
    /// </summary>
    [Collection(nameof(Phone))]
    public class MapTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test and disposes it afterwards, so a test that fails
        /// while offline still leaves the network on for the next one.
        /// </summary>
        public void Dispose() => Phone.Do("network on");

        [Fact]
        public void StoresShowOnTheMapByCityAndTypeAndAMarkerLeadsTheWayToItsStore()
        {
            var screen = Phone.Start().Execute("menu menu_retail_stores");
            Assert.Contains("citySpinner AppCompatTextView \"Симферополь\"", screen);
            Assert.Contains("mapView MapView camera 44.9521,34.1024 marker 44.9505,34.101 marker 44.9376,34.127 marker 44.616,33.525 marker 44.496,34.168", screen);

            Phone.Do("tap citySpinner", "dialog Ялта", "tap typeSpinner");
            screen = Phone.Do("dialog Салоны");
            Assert.Contains("typeSpinner AppCompatTextView \"Салоны\"", screen);
            // The "center" row of the link theory shows these same two markers under the default
            // city, so the city choice shows here only as the new camera position.
            Assert.Contains("mapView MapView camera 44.4952,34.1663 marker 44.616,33.525 marker 44.496,34.168", screen);

            // Index 1 of the two filtered markers is the one at 44.496,34.168, the same
            // coordinates the action button hands on as a geo address.
            screen = Phone.Do("row mapView 1");
            Assert.Contains("markerTitle AppCompatTextView \"Центр обслуживания в Ялте\"", screen);
            Assert.Contains("markerDescription SpannableTextView \"Центр обслуживания в Ялте, ежедневно 9:00–20:00\"", screen);

            Assert.Contains(Phone.Opened + "geo:44.496,34.168", Phone.Do("tap floatingActionButton"));
        }

        [Fact]
        public void ATapOnTheCollapsedSheetOfAStoreExpandsIt()
        {
            Phone.Start().Execute("menu menu_retail_stores");
            Phone.Do("row mapView 0");
            // Single fails if the layout holds no bottom sheet or more than one.
            var sheet = AndroidRuntime.CurrentActivity.Content.Descendants().Single(v => v.Id == ResourceTable.GetId("id", "bottomSheet"));
            Assert.Equal(BottomSheetBehavior.StateCollapsed, BottomSheetBehavior.From(sheet).State);

            System.Threading.Thread.Sleep(600);
            AndroidRuntime.Run(() =>
            {
                // A down and an up at the same point, with no move between them, make a tap at the
                // sheet's top-left corner.
                sheet.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, 0, 0));
                sheet.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 0, 0));
            });

            Assert.Equal(BottomSheetBehavior.StateExpanded, BottomSheetBehavior.From(sheet).State);
        }

        [Fact]
        public void TerminalsFromThePaymentScreenShowOnTheMapWithoutATypeFilter()
        {
            Phone.Start().Execute("menu menu_common_payment");
            var screen = Phone.Do("tap btnTerminalsMenu");
            Assert.Contains("== NavigationDrawerActivity / TerminalsMapFragment", screen);
            Assert.Contains("mapView MapView camera 44.9521,34.1024 marker 44.941,34.123 marker 45.032,35.39 marker 44.605,33.53", screen);
            Assert.DoesNotContain("typeSpinner", screen);

            // The third marker in the list above, whose coordinates the geo address below repeats.
            screen = Phone.Do("row mapView 2");
            Assert.Contains("markerTitle AppCompatTextView \"Терминал на автостанции\"", screen);
            Assert.Contains(Phone.Opened + "geo:44.605,33.53", Phone.Do("tap floatingActionButton"));
        }

        [Fact]
        public void CoverageMapOpensItsAddressAndOfflineOffersARetry()
        {
            var screen = Phone.Start().Execute("menu menu_common_map");
            Assert.Contains($"webView WebView url=\"{AppBuildSettings.CoverageMapUrl}\"", screen);

            screen = Phone.Do("network off", "route volnaapp://content/map/0");
            Assert.Contains("recoverableExceptionMessage AppCompatTextView \"Нет подключения к интернету\"", screen);
            // No url attribute anywhere on the screen means the web view holds no address while
            // offline.
            Assert.DoesNotContain("url=", screen);

            // The network comes back before the retry, and the retry alone clears the error and
            // loads the address.
            screen = Phone.Do("network on", "tap recoverableExceptionRetryButton");
            Assert.DoesNotContain("recoverableExceptionMessage", screen);
            Assert.Contains($"url=\"{AppBuildSettings.CoverageMapUrl}\"", screen);
        }

        [Theory]
        [InlineData("point", "Партнёрские", "camera 44.9521,34.1024 marker 44.9505,34.101\n")]
        [InlineData("salon", "Мини-салоны", "camera 44.9521,34.1024 marker 44.9376,34.127\n")]
        [InlineData("center", "Салоны", "camera 44.9521,34.1024 marker 44.616,33.525 marker 44.496,34.168\n")]
        public void StoresLinkPresetsTheTypeFilter(string type, string label, string markers)
        {
            // Carriage returns are stripped so the "\n" ending each expected marker list can
            // match; that newline makes the check fail if any further marker follows.
            var screen = Phone.Start().Execute($"route volnaapp://content/sales/0?type={type}").Replace("\r", "");
            Assert.Contains($"typeSpinner AppCompatTextView \"{label}\"", screen);
            Assert.Contains(markers, screen);
        }

        [Fact]
        public void AFilterThatHidesTheChosenStoreClosesItsSheet()
        {
            Phone.Start().Execute("menu menu_retail_stores");
            Assert.Contains("markerTitle AppCompatTextView \"Пункт продаж «Центральный рынок»\"", Phone.Do("row mapView 0"));

            var screen = Phone.Do("tap typeSpinner", "dialog Мини-салоны");
            // The title line ending right after its view type means the title text is empty once
            // the chosen store is filtered out.
            Assert.Contains("markerTitle AppCompatTextView\n", screen.Replace("\r", ""));
        }

        [Fact]
        public void TheCityChosenOnOneMapIsTheNextMapsCity()
        {
            Phone.Start().Execute("menu menu_retail_stores");
            Phone.Do("tap citySpinner", "dialog Феодосия");

            var screen = Phone.Do("route volnaapp://content/terminals/0");
            Assert.Contains("citySpinner AppCompatTextView \"Феодосия\"", screen);
            // The camera sits on the city picked on the store map even though the terminals map
            // was opened by a link.
            Assert.Contains("mapView MapView camera 45.0319,35.3824", screen);
        }
    }
}
