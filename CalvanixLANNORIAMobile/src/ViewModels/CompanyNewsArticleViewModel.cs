/*
 * Loads one article from the "news" path. A NotFound response maps to a fixed Russian message
 * saying the news item was not found.
 */
using System.Net;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class CompanyNewsArticleViewModel : ItemViewModel<Article>
    {
        #region Constructors

        public CompanyNewsArticleViewModel()
            : base("news", new()
            {
                { HttpStatusCode.NotFound, "Здесь должна была быть новость, но мы ее не нашли" }
            })
        { }

        #endregion
    }
}
