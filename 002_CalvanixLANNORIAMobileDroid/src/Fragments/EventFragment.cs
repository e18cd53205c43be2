using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    /// <summary>
    /// Event detail screen: the brief line shows the venue, and a separate clickable view opens the
    /// source URL.
    /// </summary>
    public class EventFragment : ArticleFragment<EventViewModel, Event>
    {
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

            _briefDescriptionTextView.Text = @event.Metadata.Place;
            if (@event.Metadata.SourceUrl.IsPresent())
            {
                // Like the landmark screen, this handler is added on every SetItem call and is
                // never removed.
                _clickableSourceTextView.Click += (s, e) => Router.Open(@event.Metadata.SourceUrl);
                _clickableSourceTextView.Visibility = Android.Views.ViewStates.Visible;
            }
        }
    }
}
