/*
 * Shows a plain message screen: the "title" argument becomes the toolbar title and the "message"
 * argument fills the single text view.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.ViewModels;
using Refractored.Controls;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class MessageFragment : RoutableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_message, container, false);

            SetSupportActionBar(view, Arguments.GetString("title"));

            var messageView = view.FindViewById<TextView>(Resource.Id.messageView);
            messageView.Text = Arguments.GetString("message");
            return view;
        }
    }
}
