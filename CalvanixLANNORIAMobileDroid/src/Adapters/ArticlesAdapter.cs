/*
 * Shows articles in a RecyclerView, each row inflated from view_item_menu_article with an image,
 * the publish date and the title. In compact mode the image is hidden on every row. Tapping a row
 * raises ItemClick with the article's Id, read from the holder at tap time so recycled rows report
 * the article currently bound.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using IList = System.Collections.IList;
using View = Android.Views.View;
using Android.Views;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
  public class ArticlesAdapter : RecyclerView.Adapter
  {
    public Context Context { get; }
    /// <summary>
    /// ItemCount and OnBindViewHolder read this list on every call, so the count always follows
    /// whatever list is assigned here.
    /// </summary>
    public List<Content<Article>> Items { get; set; }
    public bool CompactModeEnabled { get; }
    public override int ItemCount => Items.Count;

    public event EventHandler<Helpers.EventArgs<long>> ItemClick; 

    public ArticlesAdapter(Context context, List<Content<Article>> items, bool compactModeEnabled = false)
    {
      Context = context;
      Items = items;
      CompactModeEnabled = compactModeEnabled;
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
      ((ArticleViewHolder) holder).Bind(Items[position]);
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
      var view = LayoutInflater.From(Context).Inflate(Resource.Layout.view_item_menu_article, parent, false);
      // The adapter's flag has no setter, so each holder gets the same compact setting once at
      // creation and keeps it.
      var viewHolder = new ArticleViewHolder(view) {CompactModeEnabled = CompactModeEnabled};
      view.Click += delegate
      {
        ClickEventHandler.Run(() =>
        {
          // Id is the value stored by the latest Bind on this holder.
          ItemClick?.Invoke(this, new Helpers.EventArgs<long> {Value = viewHolder.Id});
        });
      };
      return viewHolder;
    }

    private class ArticleViewHolder : RecyclerView.ViewHolder
    {
      private readonly AspectRatioImageView _imageView;
      private readonly TextView _publishDateTextView;
      private readonly TextView _titleTextView;
      private bool _compactModeEnabled;

      public ArticleViewHolder(View view) : base(view)
      {
        _imageView = view.FindViewById<AspectRatioImageView>(Resource.Id.imageView);
        _publishDateTextView = view.FindViewById<TextView>(Resource.Id.publishDateTextView);
        _titleTextView = view.FindViewById<TextView>(Resource.Id.titleTextView);
      }

      public long Id { get; set; }

      /// <summary>
      /// The setter does nothing when the value is unchanged. A new holder starts at false, so
      /// passing false leaves the image visibility as inflated.
      /// </summary>
      public bool CompactModeEnabled
      {
        get => _compactModeEnabled;
        set
        {
          if(_compactModeEnabled == value)
            return;
          _compactModeEnabled = value;
          _imageView.Visibility = _compactModeEnabled ? ViewStates.Gone : ViewStates.Visible;
        }
      }

      public void Bind(Content<Article> article)
      {
        Id = article.Id;
        // Compact mode or a missing URL hides the image. In the else branch Visible is set again
        // because a recycled holder may have hidden it for an earlier article.
        if(CompactModeEnabled || article.ImageUrl.IsMissing())
          _imageView.Visibility = ViewStates.Gone;
        else
        {
          _imageView.Source = article.ImageUrl;
          _imageView.Visibility = ViewStates.Visible;
        }
        // Shows only the date part of Metadata.PublishDate, using the DefaultDate format.
        _publishDateTextView.Text = article.Metadata.PublishDate.ToString(DateTimeFormat.DefaultDate);
        _titleTextView.Text = article.Title;
      }
    }
  }
}
