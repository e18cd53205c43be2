using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    /// <summary>
    /// List of service categories above which its own error view shows a failed load. Without
    /// categories only the list is hidden, so the error view stays visible.
    /// </summary>
    public class ServiceCategoryListView : LinearLayout
    {
        private readonly RecyclerView _recyclerView;

        public RecoverableExceptionView ExceptionView { get; }

        /// <summary>
        /// A new adapter for each Set; null when there are no categories.
        /// </summary>
        public ServiceCategoriesAdapter Adapter { get; private set; }

        public ServiceCategoryListView(Context context) : this(context, null)
        {
        }

        public ServiceCategoryListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;

            ExceptionView = new RecoverableExceptionView(context, null) { Visibility = ViewStates.Gone };
            AddView(ExceptionView);

            _recyclerView = new RecyclerView(context);
            AddView(_recyclerView);
        }

        public void Set(List<Category<Service>> categories)
        {
            Adapter = categories.ArePresent() ? new ServiceCategoriesAdapter(Context, categories) : null;
            _recyclerView.SetAdapter(Adapter, ItemDecorationType.Line);
            _recyclerView.Visibility = Adapter == null ? ViewStates.Gone : ViewStates.Visible;

            if (Adapter != null)
            {
                Visibility = ViewStates.Visible;
            }
        }
    }
}
