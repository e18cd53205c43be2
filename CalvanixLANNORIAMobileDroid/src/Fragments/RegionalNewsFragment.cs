/*
 * A news list for the region, titled with the community_news string. Tapping an article opens a
 * detail fragment with its id and an article view model whose InnerViewModel is this list's
 * ViewModel.
 */
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class RegionalNewsFragment : ArticlesFragment<RegionalNewsArticleListViewModel>
    {
        public RegionalNewsFragment() : base(Resource.String.community_news, false) { }

        protected override void Adapter_ItemClick(object sender, Helpers.EventArgs<long> e)
        {
            // The detail fragment gets the same title resource and shares this list's view model
            // object instead of reloading the list.
            Router.Add(new NewsArticleFragment<RegionalNewsArticleViewModel>(_fragmentTitleResourceId) {
                    Arguments = new BundleBuilder()
                        .PutLong("id", e.Value),
                    ViewModel = new RegionalNewsArticleViewModel {
                        InnerViewModel = ViewModel
                    }
                }
            );
        }
    }
}
