/*
 * Lists questions by title and reports the Id of a clicked one through ItemClick. It uses the
 * separate QuestionViewHolder class and the content_question layout, which
 * QuestionCategoriesAdapter also uses. OnCreateViewHolder wires one click per holder, and
 * OnBindViewHolder binds the question at that position.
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
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    internal class QuestionsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The count comes from the list passed to the constructor, so the caller's changes to that
        /// list are what the adapter reads next.
        /// </summary>
        public override int ItemCount => Questions.Count;

        public Context Context { get; }
        public List<Content<QuestionAnswer>> Questions { get; }

        public event EventHandler<EventArgs<long>> ItemClick;

        public QuestionsAdapter(Context context, List<Content<QuestionAnswer>> questions)
        {
            Context = context;
            Questions = questions;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((QuestionViewHolder)holder).Bind(Questions[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.content_question, parent, false);
            var viewHolder = new QuestionViewHolder(view);

            // The Id is read when the click happens, after Bind has set it for the row's current
            // question.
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
    }
}
