/*
 * Pages through articles at the "crimeaNews" path, 32 per page, ordered by "publishDate&desc".
 */
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class RegionalNewsArticleListViewModel : ItemListViewModel<Article>
    {
        #region Constructors

        public RegionalNewsArticleListViewModel()
            : base("crimeaNews", "publishDate&desc", 32)
        { }

        #endregion
    }
}
