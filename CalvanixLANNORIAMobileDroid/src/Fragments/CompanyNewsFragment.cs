/*
 * Shows the company news article list in compact mode. Tapping an item opens a news article screen
 * for the tapped id, with a view model that wraps this list's own view model.
 */
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class CompanyNewsFragment : ArticlesFragment<CompanyNewsArticleListViewModel>
    {
        public CompanyNewsFragment() : base(fragmentTitleResourceId: Resource.String.CompanyNewsTitle, compactModeEnabled: true)
        {
        }

        protected override void Adapter_ItemClick(object sender, Helpers.EventArgs<long> e)
        {
            // The article fragment gets the list's title resource, the tapped item's id as the
            // "id" long argument, and the list view model as InnerViewModel.
            Router.Add(new NewsArticleFragment<CompanyNewsArticleViewModel>(_fragmentTitleResourceId)
            {
                Arguments = new BundleBuilder()
                    .PutLong("id", e.Value),
                ViewModel = new CompanyNewsArticleViewModel
                {
                    InnerViewModel = ViewModel,
                },
            });
        }
    }
}
