/*
 * Lists question categories by key and reports the key of a clicked row through ItemClick.
 * OnCreateViewHolder inflates content_question, the same layout QuestionsAdapter uses, and
 * attaches the click. OnBindViewHolder writes the category key into the row's text view, and the
 * key sent on click is read back from that text view rather than stored separately.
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
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    internal class QuestionCategoriesAdapter : RecyclerView.Adapter
    {
        public override int ItemCount => Items.Count;

        public Context Context { get; }
        public List<Category<QuestionAnswer>> Items { get; }

        public event EventHandler<EventArgs<string>> ItemClick;

        public QuestionCategoriesAdapter(Context context, List<Category<QuestionAnswer>> items)
        {
            Context = context;
            Items = items;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((CategoryViewHolder) holder).Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.content_question, parent, false);
            var viewHolder = new CategoryViewHolder(view);

            // Evaluated at click time, so a recycled row sends the key of the category it
            // currently shows.
            view.Click += (sender, e) =>
            {
                ClickEventHandler.Run(() =>
                {
                    ItemClick?.Invoke(this, new EventArgs<string>
                    {
                        Value = viewHolder.Key
                    });
                });
            };

            return viewHolder;
        }

        private class CategoryViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _textView;

            /// <summary>
            /// Reads the displayed text, so it equals the category Key only while nothing else
            /// changes the text view; in this adapter, Bind is the only writer.
            /// </summary>
            public string Key => _textView.Text;

            public CategoryViewHolder(View view)
                : base(view)
            {
                _textView = view.FindViewById<TextView>(Resource.Id.textView);
            }

            public void Bind(Category<QuestionAnswer> category)
            {
                _textView.Text = category.Key;
            }
        }
    }
}
