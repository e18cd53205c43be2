/*
 * Supplies the rows of a large app widget's collection, one row per subscriber profile held in
 * Settings. Android calls Count and GetViewAt for each position, and GetViewAt builds a fresh
 * RemoteViews for that row. Each row gets the phone number, tariff and balance, then voice,
 * internet and SMS remainders. These come from prepaid packages when the profile has any, and
 * otherwise from resource balances. The Profiles list is read at construction and read again in
 * OnDataSetChanged, so new profiles only appear after that callback runs. Each row also carries a
 * fill-in intent with its position and phone number for click handling.
 */
using Android.App;
using Android.Content;
using Android.Views;

namespace Calvanix.LANNORIA.Mobile.Droid.Widget
{
    using System;
    using System.Collections.Generic;
    using Android.Text;
    using Android.Widget;
    using Calvanix.LANNORIA.Mobile.Helpers;
    using Java.Lang;
    using Models;
    using Calvanix.LANNORIA.Mobile.Extensions;
    using System.Globalization;

    using Models.MiddleApi.Shared;
    using Models.MiddleApi.AccountService;

    public class WidgetLargeListFactory : Java.Lang.Object, RemoteViewsService.IRemoteViewsFactory
    {
        readonly Context Context;
        /// <summary>
        /// GetViewAt indexes into this list and Count reports its size. This code only replaces the
        /// reference and never changes the list's contents, so the initial empty list is
        /// overwritten by the constructor.
        /// </summary>
        List<SubscriberInfo> Profiles = new List<SubscriberInfo>();

        public WidgetLargeListFactory(Context context)
        {
            Context = context;
            Profiles = Settings.Profiles.Profiles;
        }

        /// <summary>
        /// An empty profile list gives a widget with zero rows.
        /// </summary>
        public int Count => Profiles.Count;

        /// <summary>
        /// The position serves as the id. With HasStableIds true, ids stay meaningful only while
        /// the profile order is unchanged between refreshes.
        /// </summary>
        public long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Each call inflates a new row layout, so every view state set here starts from the
        /// layout's own defaults rather than from an earlier row.
        /// </summary>
        public RemoteViews GetViewAt(int position)
        {
            RemoteViews rowView = new RemoteViews(Context.PackageName, Resource.Layout.widget_large_profile_layout);
            // Fills one quick-balance cell (voice, internet or SMS) from a resource balance. The
            // five ids are the cell container, its icon, number, unit and placeholder text views.
            // It captures rowView, so it writes into the row being built.
            void BindResourceBalance(
                Content<ResourceBalance> resourceBalance,
                int layoutId,
                int viewIconId,
                int viewValueId,
                int viewUnitId,
                int viewValueDefaultId)
            {
                // A null balance from Find arrives here. The number and unit are hidden and the
                // fixed tariff placeholder text is shown instead.
                if (resourceBalance.IsMissing())
                {
                    rowView.SetViewVisibility(layoutId, ViewStates.Visible);
                    rowView.SetViewVisibility(viewValueId, ViewStates.Gone);
                    rowView.SetViewVisibility(viewUnitId, ViewStates.Gone);
                    rowView.SetViewVisibility(viewValueDefaultId, ViewStates.Visible);
                    rowView.SetTextViewText(viewValueDefaultId, "По тарифу");
                    return;
                }

                // Both paths set all four views, so the number and the placeholder are never
                // visible together.
                rowView.SetViewVisibility(layoutId, ViewStates.Visible);
                rowView.SetViewVisibility(viewValueId, ViewStates.Visible);
                rowView.SetViewVisibility(viewUnitId, ViewStates.Visible);
                rowView.SetViewVisibility(viewValueDefaultId, ViewStates.Gone);

                // Only Time, Sms and Traffic are handled. Any other unit type leaves the icon and
                // texts at their layout defaults while the number and unit views stay visible.
                switch (resourceBalance.Metadata.UnitType)
                {
                    case UnitType.Time:
                        // Options equal to 1 selects the "free" icon variant.
                        rowView.SetImageViewResource(
                            viewIconId,
                            resourceBalance.Options == 1
                                ? Resource.Drawable.ic_widget_icon_time_free
                                : Resource.Drawable.ic_widget_icon_time);

                        // Invariant "N0" gives group separators and no decimals regardless of
                        // device locale, e.g. 1234 becomes "1,234".
                        rowView.SetTextViewText(viewValueId, resourceBalance.Metadata.Value.ToString("N0", CultureInfo.InvariantCulture));
                        rowView.SetTextViewText(viewUnitId, Context.Resources.GetString(Resource.String.widget_units_minute));
                        break;
                    case UnitType.Sms:
                        rowView.SetImageViewResource(
                            viewIconId,
                            resourceBalance.Options == 1
                                ? Resource.Drawable.ic_widget_icon_sms_free
                                : Resource.Drawable.ic_widget_icon_sms_free);

                        rowView.SetTextViewText(viewValueId, resourceBalance.Metadata.Value.ToString("N0", CultureInfo.InvariantCulture));
                        rowView.SetTextViewText(viewUnitId, Context.Resources.GetString(Resource.String.widget_units_sms));
                        break;
                    case UnitType.Traffic:
                        rowView.SetImageViewResource(
                            viewIconId,
                            resourceBalance.Options == 1
                                ? Resource.Drawable.ic_widget_icon_traffic_free
                                : Resource.Drawable.ic_widget_icon_traffic);

                        // Values of 1024 and up are divided by 1024 and shown with the GB unit. A
                        // whole result such as 2048 / 1024 = 2 prints with "N0" as "2"; otherwise
                        // "N1" keeps one decimal place.
                        if (resourceBalance.Metadata.Value >= 1024)
                        {
                            var value = resourceBalance.Metadata.Value / 1024;

                            rowView.SetTextViewText(
                                viewValueId,
                                value.ToString(value == (int)value ? "N0" : "N1", CultureInfo.InvariantCulture));

                            rowView.SetTextViewText(viewUnitId, Context.Resources.GetString(Resource.String.widget_units_gb));
                        }
                        else if (resourceBalance.Metadata.Value == -1)
                        {
                            // A value of -1 is treated as unlimited. The number and unit are
                            // hidden and the unlimited text goes into the placeholder view.
                            rowView.SetViewVisibility(viewValueId, ViewStates.Gone);
                            rowView.SetViewVisibility(viewUnitId, ViewStates.Gone);
                            rowView.SetViewVisibility(viewValueDefaultId, ViewStates.Visible);

                            rowView.SetTextViewText(
                                viewValueDefaultId,
                                Context.Resources.GetString(Resource.String.widget_value_unlimited));
                        }
                        else
                        {
                            // Any remaining value, including negatives other than -1, is shown in
                            // MB with a trailing space. For example, 512 becomes "512 ".
                            rowView.SetTextViewText(
                                viewValueId,
                                resourceBalance.Metadata.Value.ToString(resourceBalance.Metadata.Value == (int)resourceBalance.Metadata.Value ? "N0" : "N1", CultureInfo.InvariantCulture) + " ");

                            rowView.SetTextViewText(
                                viewUnitId,
                                Context.Resources.GetString(Resource.String.widget_units_mb));
                        }

                        break;
                }
            }

            // Same cell-filling scheme as BindResourceBalance, but driven by a prepaid package. It
            // always uses the "free" icon variants, and PackageType.Unknown is displayed as
            // minutes.
            void BindDiscount(
                Package package,
                int layoutId,
                int viewIconId,
                int viewValueId,
                int viewUnitId,
                int viewValueDefaultId)
            {
                if (package.IsMissing())
                {
                    rowView.SetViewVisibility(layoutId, ViewStates.Visible);
                    rowView.SetViewVisibility(viewValueId, ViewStates.Gone);
                    rowView.SetViewVisibility(viewUnitId, ViewStates.Gone);
                    rowView.SetViewVisibility(viewValueDefaultId, ViewStates.Visible);
                    rowView.SetTextViewText(viewValueDefaultId, "По тарифу");
                    return;
                }

                rowView.SetViewVisibility(layoutId, ViewStates.Visible);
                rowView.SetViewVisibility(viewValueId, ViewStates.Visible);
                rowView.SetViewVisibility(viewUnitId, ViewStates.Visible);
                rowView.SetViewVisibility(viewValueDefaultId, ViewStates.Gone);

                // Package types other than the five listed leave the icon and texts at their
                // layout defaults.
                switch (package.Type)
                {
                    case PackageType.Unknown:
                    case PackageType.Minutes:
                        rowView.SetImageViewResource(
                            viewIconId,
                            Resource.Drawable.ic_widget_icon_time_free);

                        rowView.SetTextViewText(viewValueId, package.RemainingValue.ToString("N0", CultureInfo.InvariantCulture) ?? "");
                        rowView.SetTextViewText(viewUnitId, Context.Resources.GetString(Resource.String.widget_units_minute));
                        break;
                    case PackageType.SMS:
                        rowView.SetImageViewResource(
                            viewIconId,
                            Resource.Drawable.ic_widget_icon_sms_free);

                        rowView.SetTextViewText(viewValueId, package.RemainingValue.ToString("N0", CultureInfo.InvariantCulture) ?? "");
                        rowView.SetTextViewText(viewUnitId, Context.Resources.GetString(Resource.String.widget_units_sms));
                        break;
                    case PackageType.TrafficAll:
                    case PackageType.TrafficOthers:
                        rowView.SetImageViewResource(
                            viewIconId,
                            Resource.Drawable.ic_widget_icon_traffic_free);

                        // IsUnlimited is consulted only when RemainingValue is below 1024. A
                        // package at or above 1024 is shown in GB even if flagged unlimited.
                        if (package.RemainingValue >= 1024)
                        {
                            var value =
                                package.RemainingValue / 1024;

                            rowView.SetTextViewText(
                                viewValueId,
                                value.ToString(value == (int)value ? "N0" : "N1", CultureInfo.InvariantCulture) ?? "");

                            rowView.SetTextViewText(viewUnitId, Context.Resources.GetString(Resource.String.widget_units_gb));
                        }
                        else if (package.IsUnlimited)
                        {
                            rowView.SetViewVisibility(viewValueId, ViewStates.Gone);
                            rowView.SetViewVisibility(viewUnitId, ViewStates.Gone);
                            rowView.SetViewVisibility(viewValueDefaultId, ViewStates.Visible);

                            rowView.SetTextViewText(
                                viewValueDefaultId,
                                Context.Resources.GetString(Resource.String.widget_value_unlimited));
                        }
                        else
                        {

                            // Below 1024 and not unlimited, the value is shown in MB with a
                            // trailing space, using "N0" for whole numbers and "N1" otherwise.
                            rowView.SetTextViewText(
                                viewValueId,
                                package.RemainingValue.ToString(package.RemainingValue == (int)package.RemainingValue ? "N0" : "N1", CultureInfo.InvariantCulture) + " ");

                            rowView.SetTextViewText(viewUnitId, Context.Resources.GetString(Resource.String.widget_units_mb));
                        }
                        break;
                }
            }

            // The null-conditional accesses below let the row render even if conversion yields no
            // user.
            var profile = User.CreateFrom(Profiles[position]);
            rowView.SetTextViewText(Resource.Id.txt_name, profile?.TelephoneNumber?.ToString(StringFormat.PhoneWithoutWhiteSpaces) ?? "");
            rowView.SetTextViewText(Resource.Id.txt_line, profile?.Tariff ?? "");
            // With no profile, the balance cell shows a fixed no-data text instead of a number.
            // Balances use two decimals in invariant culture, e.g. 150.5 becomes "150.50".
            rowView.SetTextViewText(Resource.Id.txt_balance, profile?.Balance.ToString("N2", CultureInfo.InvariantCulture) ?? "Нет данных");

            rowView.SetViewVisibility(
                Resource.Id.ic_currency,
                profile.IsPresent() ? ViewStates.Visible : ViewStates.Gone);

            // The whole quick-balance block is hidden for a missing profile, so no cell binding
            // happens in that case.
            if (profile is null)
            {
                rowView.SetViewVisibility(Resource.Id.layout_quick_balance, ViewStates.Gone);
            }
            else
            {
                rowView.SetViewVisibility(Resource.Id.layout_quick_balance, ViewStates.Visible);

                var packages = profile?.PrepaidPackages;

                // Prepaid packages take priority. Resource balances are used only when the package
                // list is null or empty.
                if (packages.IsPresent() && packages.Count > 0)
                {
                    // Find returns null when no package matches, which sends that cell to
                    // BindDiscount's placeholder branch. All three lookups require Options equal
                    // to 1, and each takes the first match.
                    BindDiscount(
                        packages.Find(x => (x.Type == PackageType.Minutes || x.Type == PackageType.Unknown) && x.Options == 1),
                        Resource.Id.layout_voice, Resource.Id.icon_voice, Resource.Id.txt_voice_value, Resource.Id.txt_voice_unit, Resource.Id.txt_voice_value_default);
                    BindDiscount(
                        packages.Find(x => (x.Type == PackageType.TrafficAll || x.Type == PackageType.TrafficOthers) && x.Options == 1),
                        Resource.Id.layout_internet, Resource.Id.icon_internet, Resource.Id.txt_internet_value, Resource.Id.txt_internet_unit, Resource.Id.txt_internet_value_default);
                    BindDiscount(
                        packages.Find(x => x.Type == PackageType.SMS && x.Options == 1),
                        Resource.Id.layout_message, Resource.Id.icon_message, Resource.Id.txt_message_value, Resource.Id.txt_message_unit, Resource.Id.txt_message_value_default);
                }
                else
                {
                    // Same three cells as the package path, filled from resource balances filtered
                    // by unit type and Options equal to 1.
                    BindResourceBalance(
                        profile?.ResourceBalances.Find(x => x.Metadata.UnitType == UnitType.Time && x.Options == 1), Resource.Id.layout_voice,
                        Resource.Id.icon_voice, Resource.Id.txt_voice_value, Resource.Id.txt_voice_unit, Resource.Id.txt_voice_value_default);
                    BindResourceBalance(
                        profile?.ResourceBalances.Find(x => x.Metadata.UnitType == UnitType.Traffic && x.Options == 1), Resource.Id.layout_internet,
                        Resource.Id.icon_internet, Resource.Id.txt_internet_value, Resource.Id.txt_internet_unit, Resource.Id.txt_internet_value_default);
                    BindResourceBalance(
                        profile?.ResourceBalances.Find(x => x.Metadata.UnitType == UnitType.Sms && x.Options == 1), Resource.Id.layout_message,
                        Resource.Id.icon_message, Resource.Id.txt_message_value, Resource.Id.txt_message_unit, Resource.Id.txt_message_value_default);
                }
            }

            // Android merges this intent into the pending intent template set on the collection.
            // The click handler can then read which row and phone number were tapped.
            Intent fillInIntent = new Intent();
            fillInIntent.PutExtra(AppWidgetLarge.ITEM_POSITION, position);
            fillInIntent.PutExtra(AppWidgetLarge.ITEM_USERNAME, profile?.TelephoneNumber);
            rowView.SetOnClickFillInIntent(Resource.Id.layout_profile, fillInIntent);

            return rowView;
        }

        /// <summary>
        /// Returning null lets Android show its default loading view while rows are built.
        /// </summary>
        public RemoteViews LoadingView => null;
        /// <summary>
        /// Every row uses the same layout, so one view type suffices.
        /// </summary>
        public int ViewTypeCount => 1;
        public bool HasStableIds => true;
        public void OnCreate()
        {
        }

        /// <summary>
        /// This only swaps in the current profile list. Count and GetViewAt see the new data on the
        /// next pass.
        /// </summary>
        public void OnDataSetChanged()
        {
            Profiles = Settings.Profiles.Profiles;
        }

        public void OnDestroy()
        {
        }
    }
}
