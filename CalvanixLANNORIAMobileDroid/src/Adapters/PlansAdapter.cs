/*
 * Feeds a RecyclerView with plan cards built from Content<Plan> items. OnCreateViewHolder inflates
 * the card layout and wires its click once per holder. OnBindViewHolder fills the holder with the
 * item at that position and flags it as the user's plan when its Id equals UserPlanId. Clicks are
 * reported through ItemClick, carrying the Id of whichever plan the holder showed last. The list
 * is held by reference, so a caller that changes it must notify the adapter itself.
 */
using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Android.Content;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class PlansAdapter : RecyclerView.Adapter
    {
        public Context Context { get; }
        public List<Content<Plan>> Items { get; }
        /// <summary>
        /// Null means no row matches, since a plan Id never equals null, so every user-plan badge
        /// stays hidden.
        /// </summary>
        public long? UserPlanId { get; }

        public override int ItemCount => Items.Count;

        public event EventHandler<EventArgs<long>> ItemClick;

        public PlansAdapter(Context context, List<Content<Plan>> plans, long? userPlanId = null)
        {
            Context = context;
            Items = plans;
            UserPlanId = userPlanId;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (PlanViewHolder)holder;
            // For example, with UserPlanId 7, only the row whose plan Id is 7 gets isUserPlan true
            // and shows the badge layout.
            viewHolder.Bind(Items[position], Items[position].Id == UserPlanId);
        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.itemview_plan, parent, false);
            var viewHolder = new PlanViewHolder(view);

            // Registered once per created holder, the lambda reads viewHolder.Id when the click
            // happens, so after recycling it reports the plan bound most recently, not the first
            // one.
            view.Click += (sender, e) => ClickEventHandler.Run(() =>
            {
                ItemClick?.Invoke(this, new EventArgs<long>()
                {
                    Value = viewHolder.Id
                });
            });

            return viewHolder;
        }

        class PlanViewHolder : RecyclerView.ViewHolder
        {
            readonly AspectRatioImageView _imageView;
            readonly TextView _nameTextView;
            readonly TextView _shortDescriptionTextView;
            readonly LinearLayout _userTariffPlanLayout;
            readonly RecyclerView _keyFeaturesRecyclerView;
            public long Id { get; private set; }

            public PlanViewHolder(View view) : base(view)
            {
                _imageView = view.FindViewById<AspectRatioImageView>(Resource.Id.itemview_plan_imageView);
                _nameTextView = view.FindViewById<TextView>(Resource.Id.itemview_plan_TextView_headline);
                _shortDescriptionTextView = view.FindViewById<TextView>(Resource.Id.itemview_plan_TextView_shortDescription);
                _userTariffPlanLayout = view.FindViewById<LinearLayout>(Resource.Id.itemview_plan_LinearLayout_userTariffPlan);
                _keyFeaturesRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.itemview_plan_RecyclerView_keyFeatures);
            }

            public void Bind(Content<Plan> plan, bool isUserPlan)
            {
                Id = plan.Id;
                _imageView.Source = plan.ImageUrl;
                _nameTextView.Text = plan.Title;
                _shortDescriptionTextView.Text = plan.Metadata.ShortDescription;
                // Gone rather than Invisible, so rows for other plans leave no space for the
                // badge; setting it on every bind clears a badge left over from a recycled row.
                _userTariffPlanLayout.Visibility = isUserPlan ? ViewStates.Visible : ViewStates.Gone;
                // A new KeyFeaturesAdapter is built on every bind, so the nested feature lists of
                // different rows never share an adapter.
                _keyFeaturesRecyclerView.SetAdapter(new KeyFeaturesAdapter(ItemView.Context, plan.Metadata.KeyFeatures), ItemDecorationType.None, LinearLayoutOrientation.Vertical, null);
            }
        }
    }
}
