/*
 * Lists events in a RecyclerView, each row with an optional image, a relative start date, a title
 * and a place. OnCreateViewHolder inflates content_event, wraps it in an EventViewHolder and wires
 * a click that reports the holder's current event Id through ItemClick. OnBindViewHolder fills the
 * holder from Items. Unlike the other adapters in these files, Items has a setter, so the list can
 * be replaced as a whole.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    internal class EventsAdapter : RecyclerView.Adapter
    {
        public override int ItemCount => Items.Count;

        public Context Context { get; }
        public List<Content<Event>> Items { get; set; }

        public event EventHandler<EventArgs<long>> ItemClick;

        public EventsAdapter(Context context, List<Content<Event>> items)
        {
            Context = context;
            Items = items;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((EventViewHolder) holder).Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.content_event, parent, false);
            var viewHolder = new EventViewHolder(view);

            // The lambda reads viewHolder.Id at click time, so a recycled row reports the event it
            // currently shows.
            view.Click += (sender, e) =>
            {
                ClickEventHandler.Run(() =>
                {
                    ItemClick?.Invoke(this, new EventArgs<long>
                    {
                        Value = viewHolder.Id
                    });
                });
            };

            return viewHolder;
        }

        private class EventViewHolder : RecyclerView.ViewHolder
        {
            private readonly Droid.Views.AspectRatioImageView _imageView;
            private readonly TextView _startDateTextView;
            private readonly TextView _titleTextView;
            private readonly TextView _placeTextView;

            /// <summary>
            /// Set by Bind and read by the click handler in OnCreateViewHolder.
            /// </summary>
            public long Id { get; set; }

            public EventViewHolder(View view)
                : base(view)
            {
                _imageView = view.FindViewById<Droid.Views.AspectRatioImageView>(Resource.Id.imageView);
                _startDateTextView = view.FindViewById<TextView>(Resource.Id.startDateTextView);
                _titleTextView = view.FindViewById<TextView>(Resource.Id.titleTextView);
                _placeTextView = view.FindViewById<TextView>(Resource.Id.placeTextView);
            }

            public void Bind(Content<Event> @event)
            {
                Id = @event.Id;
                
                // With no image URL the image view is Gone, so the row collapses that space
                // instead of leaving a blank area. The Visible branch brings the image back for a
                // recycled holder that had it hidden.
                if (@event.ImageUrl.IsPresent())
                {
                    _imageView.Source = @event.ImageUrl;
                    _imageView.Visibility = ViewStates.Visible;
                }
                else
                {
                    _imageView.Visibility = ViewStates.Gone;
                }

                // The start date is formatted with the DateTimeFormat.RelativeDateTime format;
                // title and place are copied as they are.
                _startDateTextView.Text = @event.Metadata.StartDate.ToString(DateTimeFormat.RelativeDateTime);
                _titleTextView.Text = @event.Title;
                _placeTextView.Text = @event.Metadata.Place;
            }
        }
    }
}
