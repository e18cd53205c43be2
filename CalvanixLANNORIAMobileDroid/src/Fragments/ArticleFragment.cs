/*
 * Shows one content item of a generic model type: its image, its title and an HTML description
 * rendered in a web view, while subclasses fill in the brief-description and source views.
 * OnCreate looks up the item whose id came in the fragment arguments. It reuses the item from the
 * list view model's items when that item is complete, and otherwise fetches it through
 * RefreshItemAsync. OnCreateView binds the views and subscribes to the view model, so each change
 * of Item reaches SetItem, refreshes drive the progress bar, and errors show a message view whose
 * retry refetches the same id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Refractored.Controls;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class ArticleFragment<TViewModel, TModel> : RoutableFragment<TViewModel> 
        where TViewModel : ItemViewModel<TModel>, new()
    {
        /// <summary>
        /// String resource id of the action bar title, set by the constructor and applied in
        /// OnCreateView.
        /// </summary>
        protected int _fragmentTitleResourceId;
        protected AspectRatioImageView _imageView;
        protected TextView _titleTextView;
        protected TextView _briefDescriptionTextView;
        protected WebView _descriptionWebView;
        protected TextView _sourceTextView;
        protected TextView _clickableSourceTextView;

        public ArticleFragment(int fragmentTitleResourceId)
        {
            _fragmentTitleResourceId = fragmentTitleResourceId;
        }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The id comes from the fragment arguments under the key "id"; the retry action below
            // reads the same key.
            var itemId = Arguments.GetLong("id");

            var currentItem = ViewModel?
                .InnerViewModel?
                .Items?
                .FirstOrDefault(x => x.Id == itemId);
            // A list item is reused only when it is complete; otherwise the full item is requested
            // by id through the view model.
            if (currentItem.IsComplete())
            {
                ViewModel.Item = currentItem;
            }
            else
            {
                await ViewModel.RefreshItemAsync(itemId);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_article, container, false);
            SetSupportActionBar(view, _fragmentTitleResourceId);

            var progressBar = view.FindViewById<View>(Resource.Id.article_progress_bar);
            var messageView = view
                .FindViewById<RecoverableExceptionView>(Resource.Id.article_exception_message_view)
                .WithAsyncRetryAction(async () => {
                    await ViewModel
                        .RefreshItemAsync(Arguments.GetLong("id"));
                });
            var articleLayout = view.FindViewById<LinearLayout>(Resource.Id.article_layout);
            _imageView = view.FindViewById<AspectRatioImageView>(Resource.Id.article_image_view);
            _titleTextView = view.FindViewById<TextView>(Resource.Id.article_title_text_view);
            _briefDescriptionTextView = view.FindViewById<TextView>(Resource.Id.article_brief_description_text_view);
            _descriptionWebView = view.FindViewById<WebView>(Resource.Id.article_description_web_view);
            _sourceTextView = view.FindViewById<TextView>(Resource.Id.article_source_text_view);
            _clickableSourceTextView = view.FindViewById<TextView>(Resource.Id.article_clickable_source_text_view);

            var interceptingWebViewClient = new InterceptingWebViewClient();
            // The article layout is made visible only when the web view reports that the
            // description has been rendered.
            interceptingWebViewClient.Rendered += (s, e) =>
            {
                articleLayout.Visibility = ViewStates.Visible;
            };
            _descriptionWebView.UseDefaultSettings(interceptingWebViewClient, useHardwareLayerType: false);

            Subscriptions.AddRange(new List<IDisposable>
            {
                ViewModel.SubscribeOnRefresh(progressBar),
                ViewModel.SubscribeOnExceptionThrown(
                    messageView,
                    () => articleLayout.Visibility),
                ViewModel
                    .WhenAnyValue(x => x.Item)
                    .Subscribe(currentItem => SetItem(currentItem)),
            });

            return view;
        }

        protected virtual void SetItem(Content<TModel> item)
        {
            // A null item leaves every view unchanged.
            if (item == null)
            {
                return;
            }

            if (item.ImageUrl.IsPresent())
            {
                _imageView.Source = item.ImageUrl;
            }
            else
            {
                // Without an image URL the image view is hidden instead of being left empty.
                _imageView.Visibility = ViewStates.Gone;
            }

            _titleTextView.Text = item.Title;

            _descriptionWebView.Render(item.Description);
        }
    }
}
