/*
 * Pages through landmarks at the "articles" path, 32 per page, with a null orderBy.
 */
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class LandmarkListViewModel : ItemListViewModel<Landmark>
    {
        #region Constructors

        public LandmarkListViewModel()
            : base("articles", null, 32)
        { }

        #endregion
    }
}
