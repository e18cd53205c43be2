/*
 * Pages through articles at the "news" path, 32 per page, ordered by "publishDate&desc".
 */
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class CompanyNewsArticleListViewModel : ItemListViewModel<Article>
    {
        #region Constructors

        public CompanyNewsArticleListViewModel()
            : base("news", "publishDate&desc", 32)
        { }

        #endregion
    }
}
