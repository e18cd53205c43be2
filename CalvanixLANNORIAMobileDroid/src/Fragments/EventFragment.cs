/*
 * Shows an event: the base article view plus the event's place as the brief description and, when
 * a source URL is present, a tappable source view that opens it through the router.
 */
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class EventFragment : ArticleFragment<EventViewModel, Event>
    {
        private System.EventHandler _sourceClick;

        /// <summary>
        /// Passes the event title string resource on to the base, which uses it for the action bar.
        /// </summary>
        public EventFragment() : base(Resource.String.event_fragment)
        {

        }

        protected override void SetItem(Content<Event> @event)
        {
            if (@event == null)
            {
                return;
            }

            base.SetItem(@event);

            // Metadata is read without a null check, so every event passed here must carry it.
            _briefDescriptionTextView.Text = @event.Metadata.Place;
            if (@event.Metadata.SourceUrl.IsPresent())
            {
                // Like the landmark screen, the handler of an earlier SetItem call is removed
                // first, so a tap opens only the current link, once.
                _clickableSourceTextView.Click -= _sourceClick;
                _sourceClick = (s, e) => Router.Open(@event.Metadata.SourceUrl);
                _clickableSourceTextView.Click += _sourceClick;
                _clickableSourceTextView.Visibility = Android.Views.ViewStates.Visible;
            }
        }
    }
}
