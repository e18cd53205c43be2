/*
 * Shows a news article: the base article view plus its publish date as the brief description and,
 * when a source link is present, a tappable source view that opens the link through the router.
 */
using System.Globalization;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class NewsArticleFragment<TViewModel> : ArticleFragment<TViewModel, Article>
        where TViewModel : ItemViewModel<Article>, new()
    {
        private System.EventHandler _sourceClick;

        /// <summary>
        /// The title resource is passed through unchanged, so each ItemViewModel of Article can use
        /// this screen with its own title.
        /// </summary>
        public NewsArticleFragment(int fragmentTitleResourceId) : base(fragmentTitleResourceId)
        {

        }

        protected override void SetItem(Content<Article> article)
        {
            if (article == null)
            {
                return;
            }

            base.SetItem(article);

            // Formatted with the Russian culture whatever the device locale: day without a leading
            // zero, full month name in Russian, four-digit year.
            _briefDescriptionTextView.Text = article
                .Metadata
                .PublishDate
                .ToString(
                    "d MMMM yyyy",
                    new CultureInfo("ru-RU"));
            
            if (article.Metadata.SourceLink.IsPresent())
            {
                // The handler of an earlier SetItem call is removed first, so repeated updates
                // keep one; the link opens through the router.
                _clickableSourceTextView.Click -= _sourceClick;
                _sourceClick = (s, e) => Router.Open(article.Metadata.SourceLink);
                _clickableSourceTextView.Click += _sourceClick;
                _clickableSourceTextView.Visibility = Android.Views.ViewStates.Visible;
            }
        }
    }
}
