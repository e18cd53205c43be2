/*
 * Shows support questions at two levels with one class. A fragment without a matching category
 * lists the categories, and a fragment given a "categoryId" lists that category's questions. Both
 * levels share the same QuestionListViewModel instance, which is passed on when a category is
 * tapped. Categories are therefore fetched once, and the nested level only picks its category out
 * of them in RefreshAsync. _category, set there, decides both the toolbar title and which adapter
 * GetAdapter builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class SupportFragment : RoutableFragment<QuestionListViewModel>
    {
        private Category<QuestionAnswer>? _category;
        private AppCompatButton _feedbackButton;

        public override async void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When Categories is already loaded, RefreshAsync reaches no await and completes
            // synchronously. _category is therefore set before OnCreateView reads it.
            await RefreshAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_support, container, attachToRoot: false);
            
            if (_category == null)
            {
                SetSupportActionBar(view, Resource.String.questions_name);
            }
            else
            {
                SetSupportActionBar(view, _category.Key);
            }

            View progress = view.FindViewById<View>(Resource.Id.support_progress);
            RecoverableExceptionView exceptionView = 
                view.FindViewById<RecoverableExceptionView>(Resource.Id.support_exception_view)
                    .WithAsyncRetryAction(RefreshAsync);
            LinearLayout questionsLayout = view.FindViewById<LinearLayout>(Resource.Id.support_questions_layout);
            RecyclerView questionsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.support_questions_recycler_view);

            Subscriptions = new List<IDisposable>
            {
                ViewModel.WhenAnyValue(x => x.Categories).Subscribe(categories =>
                {
                    if(categories.ArePresent())
                    {
                        // A new adapter is built each time Categories emits a value for which
                        // ArePresent holds. For other values, the adapter and the layout's
                        // visibility are left untouched here.
                        questionsRecyclerView.SetAdapter(GetAdapter(), ItemDecorationType.Line, LinearLayoutOrientation.Vertical, null);
                        questionsLayout.Visibility = ViewStates.Visible;
                    }
                }),
                ViewModel.SubscribeOnRefresh(progress),
                ViewModel.SubscribeOnExceptionThrown(exceptionView, () => questionsLayout.Visibility),
            };

            _feedbackButton = view.FindViewById<AppCompatButton>(Resource.Id.fragment_button);
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            _feedbackButton.Click += FeedbackButton_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _feedbackButton.Click -= FeedbackButton_Click;
        }

        private RecyclerView.Adapter GetAdapter()
        {
            if (_category == null)
            {
                QuestionCategoriesAdapter adapter = new(Activity, ViewModel.Categories);
                adapter.ItemClick += (s, e) =>
                {
                    // The nested fragment reuses this ViewModel rather than a new one. Its
                    // RefreshAsync therefore finds Categories loaded and selects the tapped
                    // category by key.
                    Router.Add(new SupportFragment
                    {
                        Arguments = new BundleBuilder().PutString("categoryId", e.Value),
                        ViewModel = ViewModel
                    });
                };
                return adapter;
            }
            else
            {
                QuestionsAdapter adapter = new(Activity, _category.Items);
                adapter.ItemClick += (s, e) =>
                {
                    // QuestionFragment looks the id up in InnerViewModel.Questions, so it can
                    // reuse a question that this list view model already holds.
                    Router.Add(new QuestionFragment
                    {
                        Arguments = new BundleBuilder().PutLong("id", e.Value),
                        ViewModel = new QuestionViewModel { InnerViewModel = ViewModel }
                    });
                };
                return adapter;
            }
        }

        private void FeedbackButton_Click(object sender, EventArgs e)
        {
            Add<FeedbackFormFragment>();
        }

        private async Task RefreshAsync()
        {
            if (ViewModel.Categories == null)
            {
                await ViewModel.RefreshAsync(CancellationToken);
            }
            else
            {
                // Arguments may be null; then no category is selected and the fragment stays at
                // the category level.
                string? categoryId = Arguments?.GetString("categoryId");
                if (categoryId != null)
                {
                    // If no category has that key, _category stays null and the fragment falls
                    // back to the category list.
                    _category = ViewModel.Categories.FirstOrDefault(x => x.Key == categoryId);
                }
            }
        }
    }
}
