/*
 * Displays landmark content items as rows with an optional image and a title, and reports the
 * tapped landmark's content id through ItemClick. The holder stores the id on each Bind. The click
 * handler set up in OnCreateViewHolder reads it at tap time, so recycled rows report the item they
 * currently show.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class LandmarksAdapter : RecyclerView.Adapter
    {
        public Context Context { get; }
        /// <summary>
        /// Has a public setter, but this class raises no change notification when it is assigned,
        /// so existing rows are redrawn only once the adapter is notified elsewhere.
        /// </summary>
        public List<Content<Landmark>> Items { get; set; }

        public event EventHandler<EventArgs<long>> ItemClick;

        public override int ItemCount => Items.Count;

        public LandmarksAdapter(Context context, List<Content<Landmark>> landmarks)
        {
            Context = context;
            Items = landmarks;
        }

        class LandmarkViewHolder : RecyclerView.ViewHolder
        {
            public long Id { get; private set; }

            private AspectRatioImageView _imageView;
            private TextView _nameTextView;

            public LandmarkViewHolder(View view) : base(view)
            {
                _imageView = view.FindViewById<AspectRatioImageView>(Resource.Id.imageView);
                _nameTextView = view.FindViewById<TextView>(Resource.Id.nameView);
            }

            public void Bind(Content<Landmark> landmark)
            {
                Id = landmark.Id;

                // Rows without an image URL collapse the image view entirely. The visible branch
                // sets Visibility again because a recycled row may have been hidden before.
                if (landmark.ImageUrl.IsPresent())
                {
                    _imageView.Source = landmark.ImageUrl;
                    _imageView.Visibility = ViewStates.Visible;
                }
                else
                {
                    _imageView.Visibility = ViewStates.Gone;
                }

                _nameTextView.Text = landmark.Title;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var v = (LandmarkViewHolder)holder;
            v.Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(Context).Inflate(Resource.Layout.listitem_landmark, parent, false);
            var viewHolder = new LandmarkViewHolder(view);

            // Passes the landmark id, not the adapter position, to subscribers.
            view.Click += (sender, e) => ClickEventHandler.Run(() =>
            {
                ItemClick?.Invoke(this, new EventArgs<long>
                {
                    Value = viewHolder.Id
                });
            });

            return viewHolder;
        }
    }
}
