/*
 * Lists Package items, each in a view of type T built with its parameterless constructor and
 * filled through the IPackageProgressView Set method. OnCreateViewHolder creates a new T per
 * holder, and OnBindViewHolder passes it the package at that position, so the view type decides
 * how a package is drawn.
 */
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class PackagesProgressAdapter<T> : RecyclerView.Adapter
        where T : View, IPackageProgressView, new()
    {
        public override int ItemCount => Items.Count;

        public Context Context { get; }
        public List<Package> Items { get; }

        public PackagesProgressAdapter(Context context, List<Package> items)
        {
            Context = context;
            Items = items;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((PackageViewHolder) holder).Progress.Set(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The parameterless constructor of T receives neither the adapter's Context nor the
            // parent view group.
            return new PackageViewHolder(new T());
        }

        private class PackageViewHolder : RecyclerView.ViewHolder
        {
            /// <summary>
            /// Typed as T, so OnBindViewHolder can call Set without casting the item view.
            /// </summary>
            public T Progress { get; }

            public PackageViewHolder(T progress)
                : base(progress)
            {
                Progress = progress;
            }
        }
    }
}
