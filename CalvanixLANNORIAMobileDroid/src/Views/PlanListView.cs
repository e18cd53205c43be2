using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    /// <summary>
    /// List of plans with the user's plan marked; hidden while it has no plans.
    /// </summary>
    public class PlanListView : RecyclerView
    {
        /// <summary>
        /// A new adapter for each Set; null when there are no plans.
        /// </summary>
        public new PlansAdapter Adapter { get; private set; }

        public PlanListView(Context context) : this(context, null)
        {
        }

        public PlanListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void Set(List<Content<Plan>> plans, Content<Plan> userPlan = null)
        {
            Adapter = plans.ArePresent() ? new PlansAdapter(Context, plans, userPlan?.Id) : null;
            this.SetAdapter(Adapter, ItemDecorationType.Space);
            Visibility = Adapter == null ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
