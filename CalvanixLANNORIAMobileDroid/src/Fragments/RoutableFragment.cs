/*
 * Base fragment that gives derived fragments navigation and toolbar helpers. Router is taken
 * lazily from the hosting activity, and the Add, Replace and Open helpers forward to it through
 * ClickEventHandler.Run. SetSupportActionBar finds a toolbar in the inflated view, sets its title
 * and registers it with an AppCompat activity. OnStop hides the soft keyboard and dismisses any
 * router snackbar.
 */
using System.Threading;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;


namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
	public class RoutableFragment : Fragment, IRoutableFragment
	{
		private CancellationTokenSource _cancellationTokenSource;

		public override void OnStop()
		{
			base.OnStop();

			AndroidUtilities.HideSoftInput();

			Router.Snackbar?.Dismiss();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			// Only the source from the most recent CancellationToken read is held, so only that
			// read's token is cancelled here.
			_cancellationTokenSource?.CancelSafely();
		}

		public Router Router
		{
			// The first read casts Activity to IRoutableActivity, which throws if the host does
			// not implement it. The result is cached until the setter replaces it.
			get => _router ??= ((IRoutableActivity)Activity).Router;
			set => _router = value;
		}

		private Router _router;

        public CancellationToken CancellationToken => (_cancellationTokenSource = new CancellationTokenSource()).Token;

        public Toolbar SupportActionBar { get; set; }

		protected void SetSupportActionBar(Android.Views.View view, string title = null)
		{
			SupportActionBar = view.FindViewById<Toolbar>(Resource.Id.toolbar);

			if (SupportActionBar != null)
			{
				if (title.IsPresent())
				{
					var titleView = SupportActionBar.FindViewById<Android.Widget.TextView>(Resource.Id.toolbar_title);
					if (titleView != null)
					{
						titleView.Text = title;
					}
				}

				// A host that is not an AppCompatActivity still gets the title, but the toolbar is
				// not registered as its action bar.
				if (Activity is AppCompatActivity activity)
				{
					activity.SetSupportActionBar(SupportActionBar);
				}
			}
		}

		protected void SetSupportActionBar(Android.Views.View view, int titleResourceId)
		{
			SetSupportActionBar(view, Activity.GetString(titleResourceId));
		}
		
		protected void Add<TFragment>(Android.OS.Bundle bundle = null) where TFragment : RoutableFragment, new()
		{
			ClickEventHandler.Run(() => Router.Add<TFragment>(bundle));
		}

		protected void Replace<TFragment>(Android.OS.Bundle bundle = null) where TFragment : RoutableFragment, new()
		{
			ClickEventHandler.Run(() => Router.Replace<TFragment>(bundle));
		}

		protected void Replace(int menuItemId)
		{
			ClickEventHandler.Run(() => Router.Replace(menuItemId));
		}

		protected void Open(string url)
		{
			ClickEventHandler.Run(() => Router.Open(url));
		}
	}
}
