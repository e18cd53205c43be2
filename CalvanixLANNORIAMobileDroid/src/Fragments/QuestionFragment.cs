/*
 * Shows one question and its answer, chosen by the "id" argument. OnCreate looks the question up
 * in the parent list view model reached through InnerViewModel, then either uses it directly or
 * fetches it by id. OnCreateView shows the title as text and renders the description in a WebView,
 * revealing the layout only after the WebView reports that it has rendered. While the fragment is
 * started, a button adds a FeedbackFormFragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Android.Graphics;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Android.Webkit;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    internal class QuestionFragment : RoutableFragment<QuestionViewModel>
    {
        private string _title;
        private AppCompatButton _button;

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            long questionId = Arguments.GetLong("id");
            var question = ViewModel.InnerViewModel?.Questions?.FirstOrDefault(x => x.Id == questionId);
            // This is set before the await below, so the title is ready when OnCreateView calls
            // SetSupportActionBar. A question that is not found, or has no category, falls back to
            // the questions_name string.
            _title = question?.Metadata?.Category ?? Activity.GetString(Resource.String.questions_name);

            // Unless IsComplete accepts the cached question, it is loaded again by id through the
            // view model. The result arrives through the Question property, which OnCreateView
            // observes.
            if (!question.IsComplete())
            {
                await ViewModel.RefreshAsync(questionId, CancellationToken);
            }
            else
            {
                ViewModel.Question = question;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_question, container, attachToRoot: false);
            
            SetSupportActionBar(view, title: _title);

            View progress = view.FindViewById<View>(Resource.Id.question_progress);
            // Retry reads the id from Arguments again and repeats the same fetch as OnCreate.
            RecoverableExceptionView exceptionView = view.FindViewById<RecoverableExceptionView>(Resource.Id.question_exception_view).WithAsyncRetryAction(async () =>
            {
                await ViewModel.RefreshAsync(Arguments.GetLong("id"), CancellationToken);
            });
            LinearLayout questionLayout = view.FindViewById<LinearLayout>(Resource.Id.question_layout);
            TextView questionTextView = view.FindViewById<TextView>(Resource.Id.question_title_text_view);
            WebView answerWebView = view.FindViewById<WebView>(Resource.Id.question_answer_web_view);
            _button = view.FindViewById<AppCompatButton>(Resource.Id.fragment_button);

            var interceptableWebViewClient = new InterceptingWebViewClient();
            // The question layout stays hidden until the answer HTML has rendered, so the title
            // and answer appear together.
            interceptableWebViewClient.Rendered += (s, e) => questionLayout.Visibility = ViewStates.Visible;

            answerWebView.UseDefaultSettings(interceptableWebViewClient);

            Subscriptions = new List<IDisposable>
            {
                ViewModel.WhenAnyValue(vm => vm.Question)
                    .Subscribe(question =>
                    {
                        // Question is null until it is set or fetched, and WhenAnyValue emits that
                        // initial null when subscribed.
                        if(question == null)
                        {
                            return;
                        }
                        questionTextView.Text = question.Title;
                        answerWebView.Render(question.Description);
                    }),
                ViewModel.SubscribeOnExceptionThrown(exceptionView, () => questionLayout.Visibility),
                ViewModel.SubscribeOnRefresh(progress)
            };

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // The handler is attached in OnStart and removed in OnStop. Clicks are therefore
            // handled only while the fragment is started, and a restart does not attach the
            // handler twice.
            _button.Click += Button_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _button.Click -= Button_Click;
        }

        private void Button_Click(object sender, EventArgs e)
        {
            Add<FeedbackFormFragment>();
        }
    }
}
