/*
 * Shows the about screen. The inflated view shows the installed package's version name. Tapping
 * either image opens a link taken from the link service, and tapping the card adds a feedback form
 * fragment with the review theme. Links are loaded in OnCreate, and the click handlers are
 * attached only between OnStart and OnStop.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.FeedbackService;
using ServiceLocator = Calvanix.LANNORIA.Mobile.Helpers.ServiceLocator;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
	public class AboutFragment : RoutableFragment
	{
		public TextView VersionTextView { get; set; }

		public ImageView CalvanixImageView { get; set; }

		public ImageView GismeteoImageView { get; set; }

		public CardView FeedbackCardView { get; set; }

		/// <summary>
		/// Resolved from the global service locator when the fragment is constructed, so it exists
		/// before OnCreate runs.
		/// </summary>
		private readonly ILinkService _linkService = ServiceLocator.Instance.Get<ILinkService>();

		public override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// OnCreate is async void, so the framework goes on to create the view without waiting
			// for this load to finish.
			await _linkService.LoadSafelyAsync();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_about_app, container, false);
			SetSupportActionBar(view);

			VersionTextView = view.FindViewById<TextView>(Resource.Id.versionTextView);
			CalvanixImageView = view.FindViewById<ImageView>(Resource.Id.calvanixImageView);
			GismeteoImageView = view.FindViewById<ImageView>(Resource.Id.gismeteoImageView);
			FeedbackCardView = view.FindViewById<CardView>(Resource.Id.feedbackCardView);
			
			// The version name comes from the package info of this app's own package; flags 0 asks
			// for no extra package data.
			var versionName = view.Context.PackageManager.GetPackageInfo(view.Context.PackageName, 0).VersionName;
			VersionTextView.Text = $"Версия {versionName}";

			return view;
		}

		public override void OnStart()
		{
		    base.OnStart();
		    // Added here and removed in OnStop, so each start/stop cycle leaves exactly one
		    // handler per view instead of piling up duplicates.
		    CalvanixImageView.Click += CalvanixImageView_Click;
		    GismeteoImageView.Click += GismeteoImageView_Click;
		    FeedbackCardView.Click += FeedbackCardView_Click;
		}

		public override void OnStop()
		{
		    base.OnStop();
		    CalvanixImageView.Click -= CalvanixImageView_Click;
		    GismeteoImageView.Click -= GismeteoImageView_Click;
		    FeedbackCardView.Click -= FeedbackCardView_Click;
		}
		
		private void CalvanixImageView_Click(object sender, EventArgs e)
		{
			Open(_linkService.Get(Models.LinkType.Calvanix));
		}

		private void GismeteoImageView_Click(object sender, EventArgs e)
		{
			Open(_linkService.Get(Models.LinkType.Gismeteo));
		}

		private void FeedbackCardView_Click(object sender, EventArgs e)
		{
			// The theme goes in as the enum's integer value under key "theme", so the receiving
			// fragment must read it as an int.
			this.Add<FeedbackFormFragment>(new BundleBuilder().PutInt("theme", (int)Theme.Review));
		}
	}
}
