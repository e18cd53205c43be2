/*
 * Renders each tariff criterion either as an on/off switch or as a block of selectable values, and
 * reports choices made in the value blocks. Bind picks the layout from TariffCriterionOption.
 * OnCreateViewHolder subscribes once to each holder's CriteriaView. The change handler records the
 * chosen value in CurrentCriteriaValue, adds it to the row label and raises CriteriaValueChange
 * with the row's criterion and value.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class TariffCriteriaValuesAdapter : RecyclerView.Adapter
    {
        public Context Context { get; }
        public List<Criteria> Items { get; }

        public event EventHandler<EventArgs<Criteria, CriteriaValue>> CriteriaValueChange;

        public override int ItemCount => Items.Count;

        /// <summary>
        /// Shared by all rows: it holds whichever value changed last, in any criterion.
        /// </summary>
        public CriteriaValue CurrentCriteriaValue { get; set; }

        public TariffCriteriaValuesAdapter(Context context, List<Criteria> items)
        {
            Context = context;
            Items = items;
        }

        class TariffCriteriaValuesViewHolder : RecyclerView.ViewHolder
        {
            public Criteria Criteria { get; private set; }
            public LinearLayout CriteriaRadioButtonsLayout { get; }
            public TextView CriteriaName { get; }
            public CriteriaView BlockCriteriaView { get; }
            public LinearLayout CriteriaSwitchLayout { get; }
            public TextView CriteriaSwitchName { get; }
            public SilentSwitch Switch { get; }

            public TariffCriteriaValuesViewHolder(View view) : base(view)
            {
                CriteriaRadioButtonsLayout = view.FindViewById<LinearLayout>(Resource.Id.criteriaRadioButtonsLayout);
                CriteriaName = view.FindViewById<TextView>(Resource.Id.criteriaName);
                BlockCriteriaView = view.FindViewById<CriteriaView>(Resource.Id.blockCriteriaView);
                CriteriaSwitchLayout = view.FindViewById<LinearLayout>(Resource.Id.criteriaSwitchLayout);
                CriteriaSwitchName = view.FindViewById<TextView>(Resource.Id.criteriaSwitchName);
                Switch = view.FindViewById<SilentSwitch>(Resource.Id.criteriaSwitch);
            }

            public void Bind(Criteria criteria)
            {
                Criteria = criteria;

                // Option criteria show only a switch, set from the first value, so their
                // CriteriaValues must hold at least one entry or the indexing throws.
                if (criteria.TariffCriterionOption)
                {
                    CriteriaRadioButtonsLayout.Visibility = ViewStates.Gone;
                    CriteriaSwitchLayout.Visibility = ViewStates.Visible;
                    CriteriaSwitchName.Text = criteria.TariffCriterionName;
                    Switch.Checked = criteria.CriteriaValues[0].TariffCriterionSet;
                }
                else
                {
                    // Each branch sets the visibility of both layouts because a recycled holder
                    // may have shown the other kind.
                    CriteriaRadioButtonsLayout.Visibility = ViewStates.Visible;
                    CriteriaSwitchLayout.Visibility = ViewStates.Gone;
                    // Sets the label back to the bare name; the ": value" suffix reappears only
                    // after the block reports a change.
                    CriteriaName.Text = criteria.TariffCriterionName;
                    BlockCriteriaView.InitCriteriaView(criteria.CriteriaValues);
                }
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var v = (TariffCriteriaValuesViewHolder)holder;
            v.Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(Context).Inflate(Resource.Layout.listitem_criteria_values, parent, false);
            var viewHolder = new TariffCriteriaValuesViewHolder(view);
            
            viewHolder.BlockCriteriaView.CriteriaView_CheckedChange += (sender, e) =>
            {
                // A holder exists before its first Bind, so a change reported before then has no
                // criterion and is ignored.
                if (viewHolder.Criteria == null)
                    return;

                CurrentCriteriaValue = e.Value;

                viewHolder.CriteriaName.Text = viewHolder.Criteria.TariffCriterionName + ": " + e.Value.GetValueWithUnit();
                // The sender passed on is the CriteriaView that raised the change, not the
                // adapter.
                CriteriaValueChange?.Invoke(sender, new EventArgs<Criteria, CriteriaValue>
                {
                    Value1 = viewHolder.Criteria,
                    Value2 = e.Value
                });
            };

            return viewHolder;
        }
    }
}
