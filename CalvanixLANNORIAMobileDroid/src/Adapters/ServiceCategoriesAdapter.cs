/*
 * Lists service categories by key and reports the key of a clicked row through ItemClick.
 * OnCreateViewHolder inflates content_service_category, builds the holder through its CreateFor
 * factory and attaches a click. OnBindViewHolder writes the category Key into the holder's
 * TextView, and the key sent on click is whatever that TextView shows at the moment of the click.
 */
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class ServiceCategoriesAdapter : RecyclerView.Adapter
    {
        public override int ItemCount => Items.Count;

        public Context Context { get; }
        public List<Category<Service>> Items { get; }

        public event EventHandler<EventArgs<string>> ItemClick;

        public ServiceCategoriesAdapter(Context context, List<Category<Service>> items)
        {
            Context = context;
            Items = items;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((ServiceCategoryViewHolder) holder).Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.content_service_category, parent, false);
            var viewHolder = ServiceCategoryViewHolder.CreateFor(view);

            view.Click += (s, e) =>
            {
                ClickEventHandler.Run(() =>
                {
                    // Read inside the click, not when the handler is attached, so a recycled row
                    // sends its current category.
                    var key = viewHolder.TextView.Text;

                    ItemClick?.Invoke(this, new EventArgs<string>
                    {
                        Value = key
                    });

                });
            };

            return viewHolder;
        }

        private class ServiceCategoryViewHolder : RecyclerView.ViewHolder
        {
            public Android.Widget.TextView TextView { get; }

            /// <summary>
            /// Private, so holders are made only through CreateFor.
            /// </summary>
            private ServiceCategoryViewHolder(View view)
                : base(view)
            {
                TextView = view.FindViewById<Android.Widget.TextView>(Resource.Id.textView);
            }

            public static ServiceCategoryViewHolder CreateFor(View view)
            {
                return new ServiceCategoryViewHolder(view);
            }

            /// <summary>
            /// The only writer of TextView.Text in this adapter, so the text sent on click matches
            /// the bound category key.
            /// </summary>
            public void Bind(Category<Service> category)
            {
                TextView.Text = category.Key;
            }
        }
    }
}
