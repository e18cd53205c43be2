/*
 * Shows Feature items as key and value text pairs in a RecyclerView. OnCreateViewHolder inflates
 * content_feature_key and looks up the two text views once per holder, and OnBindViewHolder writes
 * the feature at that position into them. The rows are display-only, with no click event.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class KeyFeaturesAdapter : RecyclerView.Adapter
    {
        public override int ItemCount => Items.Count;

        public Context Context { get; }
        public List<Feature> Items { get; }

        public KeyFeaturesAdapter(Context context, List<Feature> items)
        {
            Context = context;
            Items = items;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((KeyFeatureViewHolder) holder).Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.content_feature_key, parent, false);
            
            return new KeyFeatureViewHolder(view);
        }

        private class KeyFeatureViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _keyTextView;
            private readonly TextView _valueTextView;

            /// <summary>
            /// Both text views are found once here, so each rebind after recycling only sets text.
            /// </summary>
            public KeyFeatureViewHolder(View view)
                : base(view)
            {
                _keyTextView = view.FindViewById<TextView>(Resource.Id.keyTextView);
                _valueTextView = view.FindViewById<TextView>(Resource.Id.valueTextView);
            }

            public void Bind(Feature feature)
            {
                // Both texts are overwritten on every bind, so nothing carries over from the row's
                // previous feature.
                _keyTextView.Text = feature.Key;
                _valueTextView.Text = feature.Value;
            }
        }
    }
}
