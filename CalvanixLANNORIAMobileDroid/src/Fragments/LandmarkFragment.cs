/*
 * Shows a landmark: the base article view plus an address line and, when a source link is present,
 * a source label that becomes tappable only if the link is an absolute URI.
 */
using System;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class LandmarkFragment : ArticleFragment<LandmarkViewModel, Landmark>
    {
        private EventHandler _sourceClick;

        public LandmarkFragment() : base(Resource.String.landmark)
        {

        }

        protected override void SetItem(Content<Landmark> landmark)
        {
            if (landmark == null)
            {
                return;
            }

            base.SetItem(landmark);

            // The address is preferred; without it the city title is used, and with neither the
            // text becomes null.
            _briefDescriptionTextView.Text = landmark.Metadata.Address
                ?? landmark.Metadata.City?.Title;

            if (landmark.Metadata.SourceLink.IsPresent())
            {
                _sourceTextView.Text = "Источник: " + landmark.Metadata.SourceLink;
                _sourceTextView.Click -= _sourceClick;
                // A link that is not a well-formed absolute URI, such as a bare relative path, is
                // still shown as text but gets no tap handler.
                if (Uri.IsWellFormedUriString(landmark.Metadata.SourceLink, UriKind.Absolute))
                {
                    // The handler of an earlier SetItem call was removed above, so a tap opens
                    // only the current link, once.
                    _sourceClick = (s, e) => Open(landmark.Metadata.SourceLink);
                    _sourceTextView.Click += _sourceClick;
                }
                _sourceTextView.Visibility = Android.Views.ViewStates.Visible;
            }
        }
    }
}
