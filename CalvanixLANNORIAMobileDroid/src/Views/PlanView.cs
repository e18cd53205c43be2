using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    /// <summary>
    /// Card of one plan: image, title, description, features, site link, the editor of the plan's
    /// criteria and the plan's action button. An empty plan hides the card.
    /// </summary>
    public class PlanView : LinearLayout
    {
        private readonly AspectRatioImageView _imageView;
        private readonly TextView _titleTextView;
        private readonly TextView _shortDescriptionTextView;
        private readonly RecyclerView _keyFeaturesRecyclerView;
        private readonly RecyclerView _featuresRecyclerView;
        private readonly RecyclerView _criteriaRecyclerView;

        private List<Criteria> _criteria;
        private TariffCriteriaValuesAdapter _criteriaAdapter;

        /// <summary>
        /// The value picked last in each choice group, by criterion id; switches are read from
        /// their rows when asked.
        /// </summary>
        private readonly Dictionary<int, CriteriaValue> _chosenValues = new Dictionary<int, CriteriaValue>();

        public TextView SiteUrlTextView { get; }
        public AppCompatButton ChangeCriteriaButton { get; }
        public AppCompatButton Button { get; }

        public PlanView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;

            _imageView = new AspectRatioImageView(context, new AspectRatioProperties());
            _titleTextView = new TextView(context);
            _shortDescriptionTextView = new TextView(context);
            _keyFeaturesRecyclerView = new RecyclerView(context);
            _featuresRecyclerView = new RecyclerView(context);
            SiteUrlTextView = new TextView(context) { Id = Resource.Id.siteUrl };
            _criteriaRecyclerView = new RecyclerView(context);
            ChangeCriteriaButton = new AppCompatButton(context) { Id = Resource.Id.btn_submit };
            Button = new AppCompatButton(context) { Id = Resource.Id.button };

            AddView(_imageView);
            AddView(_titleTextView);
            AddView(_shortDescriptionTextView);
            AddView(_keyFeaturesRecyclerView);
            AddView(_featuresRecyclerView);
            AddView(SiteUrlTextView);
            AddView(_criteriaRecyclerView);
            AddView(ChangeCriteriaButton);
            AddView(Button);
        }

        public void Set(Content<Plan> plan)
        {
            if (plan == null)
            {
                Visibility = ViewStates.Gone;
                return;
            }

            var metadata = plan.Metadata;

            _imageView.Source = plan.ImageUrl;
            _titleTextView.Text = plan.Title;
            _shortDescriptionTextView.Text = metadata.ShortDescription;

            _keyFeaturesRecyclerView.SetAdapter(new KeyFeaturesAdapter(Context, metadata.KeyFeatures ?? new List<Feature>()), ItemDecorationType.None);
            _keyFeaturesRecyclerView.Visibility = metadata.KeyFeatures.ArePresent() ? ViewStates.Visible : ViewStates.Gone;
            _featuresRecyclerView.SetAdapter(new FeaturesAdapter(Context, metadata.Features ?? new List<Feature>()), ItemDecorationType.Line);
            _featuresRecyclerView.Visibility = metadata.Features.ArePresent() ? ViewStates.Visible : ViewStates.Gone;

            SiteUrlTextView.Text = metadata.SiteUrl;
            SiteUrlTextView.Visibility = metadata.SiteUrl.IsPresent() ? ViewStates.Visible : ViewStates.Gone;

            // The values come as one list; each criterion gathers the values that carry its id.
            _criteria = metadata.TariffCriteria && metadata.TariffCriteriaValues.ArePresent()
                ? metadata.TariffCriteriaValues
                    .GroupBy(x => x.TariffCriterionId)
                    .Select(x => new Criteria
                    {
                        TariffCriterionName = x.First().TariffCriterionName,
                        TariffCriterionOption = x.First().TariffCriterionOption,
                        CriteriaValues = x.ToList()
                    })
                    .ToList()
                : new List<Criteria>();

            _chosenValues.Clear();
            _criteriaAdapter = new TariffCriteriaValuesAdapter(Context, _criteria);
            _criteriaAdapter.CriteriaValueChange += CriteriaAdapter_CriteriaValueChange;
            _criteriaRecyclerView.SetAdapter(_criteriaAdapter, ItemDecorationType.Line);
            _criteriaRecyclerView.Visibility = _criteria.Any() ? ViewStates.Visible : ViewStates.Gone;

            var isUserPlan = metadata.ActivationStatus == ActivationStatus.Activated;

            // Criteria are sent for the plan the user has; on other plans they only show what
            // switching would bring.
            ChangeCriteriaButton.SetText(Resource.String.apply);
            ChangeCriteriaButton.Enabled = true;
            ChangeCriteriaButton.Visibility = isUserPlan && _criteria.Any() ? ViewStates.Visible : ViewStates.Gone;

            Button.SetText(isUserPlan ? Resource.String.plan_state_current : Resource.String.service_button_activate);
            Button.Enabled = true;

            Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Puts every criterion back to the values the plan came with.
        /// </summary>
        public void ResetCriteriaDefault()
        {
            _chosenValues.Clear();
            _criteriaAdapter?.NotifyDataSetChanged();
        }

        /// <summary>
        /// Criterion id → value id for each criterion whose chosen value is not the one set now. A
        /// switch on means its criterion's first value, off the second.
        /// </summary>
        public Dictionary<int, int> GetSelectedValuesIgnoreInitialSet()
        {
            var values = _chosenValues.Values.ToList();

            for (var i = 0; i < _criteriaRecyclerView.ChildCount; i++)
            {
                var row = _criteriaRecyclerView.GetChildAt(i);
                var criteria = _criteria[_criteriaRecyclerView.GetChildAdapterPosition(row)];

                if (criteria.TariffCriterionOption)
                {
                    var isOn = row.FindViewById<SilentSwitch>(Resource.Id.criteriaSwitch).Checked;
                    values.Add(isOn ? criteria.CriteriaValues[0] : criteria.CriteriaValues.ElementAtOrDefault(1));
                }
            }

            return values
                .Where(x => x != null && !x.TariffCriterionSet)
                .ToDictionary(x => x.TariffCriterionId, x => x.TariffCriterionValueId);
        }

        private void CriteriaAdapter_CriteriaValueChange(object sender, EventArgs<Criteria, CriteriaValue> e)
        {
            // A recycled row's earlier choice handlers still fire with values of the criterion it
            // showed before; only values of the row's own criterion count.
            if (e.Value1.CriteriaValues.Contains(e.Value2))
            {
                _chosenValues[e.Value2.TariffCriterionId] = e.Value2;
            }
        }
    }
}
