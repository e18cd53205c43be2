/*
 * Loads one article from the "crimeaNews" path. A NotFound response maps to a fixed Russian
 * message saying the news item was not found.
 */
using System.Net;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class RegionalNewsArticleViewModel : ItemViewModel<Article>
    {
        #region Constructors

        public RegionalNewsArticleViewModel()
            : base("crimeaNews", new()
            {
                { HttpStatusCode.NotFound, "Здесь должна была быть новость, но мы ее не нашли" }
            })
        { }

        #endregion
    }
}
