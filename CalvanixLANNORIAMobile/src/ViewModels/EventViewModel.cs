/*
 * Loads one event from the "events" path. A NotFound response maps to a fixed Russian message
 * saying the event description was not found.
 */
using System.Net;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class EventViewModel : ItemViewModel<Event>
    {
        #region Constructors

        public EventViewModel()
            : base("events", new()
            {
                { HttpStatusCode.NotFound, "Здесь должно было быть описание мероприятия, но мы его не нашли" }
            })
        { }

        #endregion
    }
}
