/*
 * Shows a list of accounts in a RecyclerView, one row per Account inflated from
 * view_item_account_manage. Each row shows an optional name, the formatted phone number, a
 * main-account mark, a current-account mark, an optional edit icon and an avatar looked up by
 * phone number. Tapping a row raises ItemClick and tapping its edit icon raises AccountEditClick,
 * and both pass the row's phone number. The constructor loads the font into a static field that
 * every holder reads in Bind, so it must run before any row is bound.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using AndroidX.RecyclerView.Widget;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Models;
using Android.Views;
using Android.Widget;
using Refractored.Controls;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using View = Android.Views.View;
using Settings = Calvanix.LANNORIA.Mobile.Helpers.Settings;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
  public class AccountsAdapter : RecyclerView.Adapter
  {
    public Context Context { get; }
    public List<Account> Items { get; }
    public string CurrentAccountPhone { get; }
    public bool IsEditAccountEnable { get; }
    public override int ItemCount => Items.Count;

    /// <summary>
    /// Raised with the PhoneAdditional value of the tapped row, not with its AccountId.
    /// </summary>
    public event EventHandler<Helpers.EventArgs<string>> ItemClick;
    public event EventHandler<Helpers.EventArgs<string>> AccountEditClick;

    public AccountsAdapter(Context context, List<Account> accounts, string currentAccountPhone = null, bool isEditAccountEnable = false)
    {
      Context = context;
      Items = accounts;
      CurrentAccountPhone = currentAccountPhone;
      IsEditAccountEnable = isEditAccountEnable;
      // The typeface is static and shared by all holders, so each new adapter replaces the font
      // used by every list that binds afterwards.
      AccountViewHolder.tf = Typeface.CreateFromAsset(context.Assets, "fonts/mint_regular.otf");
    }


    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
      ((AccountViewHolder) holder).Bind(Context, Items[position], CurrentAccountPhone, IsEditAccountEnable);
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
      var view = LayoutInflater.From(Context).Inflate(Resource.Layout.view_item_account_manage, parent, false);
      var viewHolder = new AccountViewHolder(view);
      // Handlers are attached once per created view, not per bind. Reading viewHolder.PhoneNumber
      // when the tap happens reports the account last bound to that recycled row.
      view.Click += delegate
      {
        ClickEventHandler.Run(() =>
        {
          ItemClick?.Invoke(this, new Helpers.EventArgs<string> {Value = viewHolder.PhoneNumber});
        });
      };
      viewHolder.AccountEditImageView.Click += delegate
      {
        ClickEventHandler.Run(() =>
        {
          AccountEditClick?.Invoke(this, new Helpers.EventArgs<string> {Value = viewHolder.PhoneNumber});
        });
      };
      return viewHolder;
    }

    /// <summary>
    /// Looks up its child views once in the constructor and rebinds them for whichever account the
    /// adapter assigns to the row.
    /// </summary>
    private class AccountViewHolder : RecyclerView.ViewHolder
    {
      private readonly TextView _nameTextView;
      private readonly TextView _phoneTextView;
      private readonly TextView _phoneMainTextView;
      private readonly ImageView _currentAccountImageView;
      public readonly ImageView AccountEditImageView;
      private readonly CircleImageView _accountAvatar;

      public AccountViewHolder(View view) : base(view)
      {
        _nameTextView = view.FindViewById<TextView>(Resource.Id.nameTextView);
        _phoneTextView = view.FindViewById<TextView>(Resource.Id.phoneTextView);
        _phoneMainTextView = view.FindViewById<TextView>(Resource.Id.phoneMainTextView);
        _currentAccountImageView = view.FindViewById<ImageView>(Resource.Id.currentAccountImageView);
        AccountEditImageView = view.FindViewById<ImageView>(Resource.Id.accountEditImageView);
        _accountAvatar = view.FindViewById<CircleImageView>(Resource.Id.accountAvatar);
      }

      public long Id { get; private set; }
      public string PhoneNumber { get; private set; }

      public void Bind(Context context, Account account, string currentUser = null, bool isEditAccountEnable = false)
      {
        Id = account.AccountId;
        // This value is what both click events report and what every current-user comparison below
        // checks against.
        PhoneNumber = account.PhoneAdditional;

        // A missing name collapses the view so it takes no space. The else branch sets Visible
        // again because a recycled holder may still be Gone from an earlier account.
        if(account.NameAccountAdditional.IsMissing())
          _nameTextView.Visibility = ViewStates.Gone;
        else
        {
          _nameTextView.Visibility = ViewStates.Visible;
          _nameTextView.Text = account.NameAccountAdditional;
        }

        _phoneTextView.Text = account.PhoneAdditional.ToString(StringFormat.TelephoneNumber);
        // Marks the row whose phone equals the authorized username. When Authorization is null the
        // left side is null and the mark is hidden for any row with a phone number.
        _phoneMainTextView.Visibility =
          Settings.Authorization?.Username == account.PhoneAdditional ? ViewStates.Visible : ViewStates.Gone;
        // With no currentUser the mark is Gone on every row. Otherwise non-matching rows use
        // Invisible, which keeps the icon's space so all rows stay aligned.
        if(currentUser.IsMissing())
          _currentAccountImageView.Visibility = ViewStates.Gone;
        else
          _currentAccountImageView.Visibility = currentUser == PhoneNumber ? ViewStates.Visible : ViewStates.Invisible;

        // The edit icon and its click handler only matter when the adapter was built with
        // isEditAccountEnable true.
        AccountEditImageView.Visibility = isEditAccountEnable ? ViewStates.Visible : ViewStates.Gone;
        
        LogHelper.D(TAG, $"currentUser = {Settings.CurrentUsername} PhoneNumber = {PhoneNumber}");

        // The phone is bold when it equals the first non-null of currentUser,
        // Settings.CurrentUsername and the authorized username. For example, with currentUser null
        // and CurrentUsername "100", only the row whose phone is "100" is bold.
        _phoneTextView.SetTypeface(tf, (currentUser ?? Settings.CurrentUsername ?? Settings.Authorization?.Username) == PhoneNumber ? TypefaceStyle.Bold : TypefaceStyle.Normal);

        PhotoHelper.SetAvatarOnView(PhoneNumber, _accountAvatar);
      }

      public static Typeface tf;
    }


    private static readonly string TAG = "AccountsAdapter";
  }
}
