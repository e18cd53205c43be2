/*
 * Holds one question row for QuestionsAdapter. Bind writes the question title into the text view
 * and keeps the question's Id for the adapter's click handler to report.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    internal class QuestionViewHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _textView;

        /// <summary>
        /// Set by Bind and read by the adapter's click handler, so it always reflects the question
        /// last bound to this row.
        /// </summary>
        public long Id { get; set; }

        public QuestionViewHolder(View view)
            : base(view)
        {
            _textView = view.FindViewById<TextView>(Resource.Id.textView);
        }

        public void Bind(Content<QuestionAnswer> question)
        {
            Id = question.Id;
            _textView.Text = question.Title;
        }
    }
}
