/*
 * Shows a list of accounts in a RecyclerView inflated from a layout resource. The view starts
 * invisible and only Set changes that: a null list keeps it hidden, an empty list shows the view
 * with the list collapsed, and a non-empty list gets a freshly built adapter.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using System.Linq;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class AccountListView : FrameLayout
    {
        public RecyclerView RecyclerView { get; }
        public AccountsAdapter Adapter { get; private set; }

        public AccountListView(Context context) : 
            this(context, null)
        {
        }

        public AccountListView(Context context, IAttributeSet attrs) : 
            base(context, attrs)
        {
            LayoutInflater inflater = LayoutInflater.From(context);

            inflater.Inflate(Resource.Layout.AccountListView, this);

            RecyclerView = base.FindViewById<RecyclerView>(Resource.Id.accountsRecyclerView);
            // Nested scrolling is disabled for the list, so it takes no part in nested scrolling
            // with an enclosing scrolling parent.
            ViewCompat.SetNestedScrollingEnabled(RecyclerView, false);

            Visibility = ViewStates.Invisible;
        }

        public void Set(List<Account> accounts, string currentAccountPhone = null, bool isEditAccountEnable = false)
        {
            if (accounts == null)
            {
                Visibility = ViewStates.Invisible;
                return;
            }
           
            if (accounts.Any())
            {
                // Each call replaces Adapter with a new one. For an empty list the previous
                // Adapter is kept, but the list is hidden.
                Adapter = new AccountsAdapter(Context, accounts, currentAccountPhone, isEditAccountEnable);

                RecyclerView.SetAdapter(Adapter, ItemDecorationType.Line, LinearLayoutOrientation.Vertical);

                RecyclerView.Visibility = ViewStates.Visible;
            }
            else
                RecyclerView.Visibility = ViewStates.Gone;

            Visibility = ViewStates.Visible;
        }
    }
}
