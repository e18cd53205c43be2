/*
 * Loads one landmark from the "articles" path. A NotFound response maps to a fixed Russian message
 * saying the landmark description was not found.
 */
using System.Net;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class LandmarkViewModel : ItemViewModel<Landmark>
    {
        #region Constructors

        public LandmarkViewModel()
            : base("articles", new()
            {
                { HttpStatusCode.NotFound, "Здесь должно было быть описание достопримечательности, но мы его не нашли" }
            })
        { }

        #endregion
    }
}
