/*
 * Shows an about screen whose three tappable sections each push a different fragment through Add.
 * Click handlers are attached by attribute: Cheeseknife binds them to the inflated view and later
 * releases them.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CheeseBind;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class AboutCrimeaFragment : RoutableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_about, container, false);

            // Binding connects each OnClick attribute below to the view with that resource id in
            // this layout.
            Cheeseknife.Bind(this, view);

            SetSupportActionBar(view, Resource.String.cats_of_crimea);

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Reset runs after the base teardown so the bound views are released once the view
            // hierarchy is gone.
            Cheeseknife.Reset(this);
        }

        [OnClick(Resource.Id.landmarksLayout)]
        private void Landmarks_Click(object sender, System.EventArgs e)
        {
            Add<LandmarksFragment>();
        }

        [OnClick(Resource.Id.eventsLayout)]
        private void Events_Click(object sender, System.EventArgs e)
        {
            Add<EventsFragment>();
        }

        [OnClick(Resource.Id.newsLayout)]
        private void News_Click(object sender, System.EventArgs e)
        {
            Add<RegionalNewsFragment>();
        }
    }
}
