/*
 * Binds resource balances to progress views of type T, where T is any View implementing
 * IResourceBalanceProgressView with a parameterless constructor. Each holder wraps a newly created
 * T as its whole item view, with no layout inflation. OnBindViewHolder hands that view its
 * Content<ResourceBalance> through Set.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class ResourceBalancesProgressAdapter<T> : RecyclerView.Adapter where T: View, IResourceBalanceProgressView, new()
    {
        public Context Context { get; }
        public List<Content<ResourceBalance>> Items { get; }

        public override int ItemCount => Items.Count;

        public ResourceBalancesProgressAdapter(Context context, List<Content<ResourceBalance>> items)
        {
            Context = context;
            Items = items;
        }

        class ResouceBalanceViewHolder : RecyclerView.ViewHolder
        {
            public T Progress { get; }

            public ResouceBalanceViewHolder(T progress) : base(progress)
            {
                Progress = progress;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var p = ((ResouceBalanceViewHolder)holder).Progress;
            p.Set(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // parent and viewType are not used, so every row gets the same kind of view built with
            // new T().
            return new ResouceBalanceViewHolder(new T());
        }
    }
}
