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
    /// List of services with their switches; hidden while it has no services.
    /// </summary>
    public class ServicePreviewListView : RecyclerView
    {
        /// <summary>
        /// A new adapter for each Set; null when there are no services.
        /// </summary>
        public new ServicesAdapter Adapter { get; private set; }

        public ServicePreviewListView(Context context) : this(context, null)
        {
        }

        public ServicePreviewListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void Set(List<Content<Service>> services)
        {
            Adapter = services.ArePresent() ? new ServicesAdapter(Context, services) : null;
            this.SetAdapter(Adapter, ItemDecorationType.Line);
            Visibility = Adapter == null ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
