/*
 * Shows a list of Feature items, each in a CollapsibleCard created in code rather than inflated
 * from a layout. OnCreateViewHolder builds one card per holder with the adapter's Context, and
 * OnBindViewHolder passes the feature at that position to the card's Set. No click event is
 * exposed.
 */
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class FeaturesAdapter : RecyclerView.Adapter
    {
        public override int ItemCount => Items.Count;

        public Context Context { get; }
        public List<Feature> Items { get; }

        public FeaturesAdapter(Context context, List<Feature> items)
        {
            Context = context;
            Items = items;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((FeatureViewHolder)holder).Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The card is built without the parent view group; the same card is reused through
            // Bind for whatever feature its row shows later.
            var collapsibleCard = new CollapsibleCard(Context);

            return new FeatureViewHolder(collapsibleCard);
        }

        private class FeatureViewHolder : RecyclerView.ViewHolder
        {
            private readonly CollapsibleCard _collapsibleCard;

            public FeatureViewHolder(CollapsibleCard collapsibleCard)
                : base(collapsibleCard)
            {
                _collapsibleCard = collapsibleCard;
            }

            /// <summary>
            /// Each bind hands the whole Feature to the card, so the card alone decides how it is
            /// displayed.
            /// </summary>
            public void Bind(Feature feature)
            {
                _collapsibleCard.Set(feature);
            }
        }
    }
}
