/*
 * Presents up to five tariff criterion choices as radio buttons and reports which value is chosen.
 * The constructor inflates the layout, collects the five buttons in order and, on every check
 * change, makes the checked one bold in the bundled font. InitCriteriaView binds a value list to
 * the buttons by index, hides the unused ones, and raises CriteriaView_CheckedChange with the
 * matching value when a button becomes checked.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Models;
using Android.Util;
using Android.Graphics;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Helpers;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class CriteriaView : RadioGroup
    {
        private static readonly string TAG = "CriteriaView";
        public RadioGroup Rg { get; }
        /// <summary>
        /// The order rb_1 to rb_5 is the index order used to pair buttons with list values.
        /// </summary>
        private readonly List<RadioButton> radioButtons = new List<RadioButton>();
        public event System.EventHandler<EventArgs<CriteriaValue>> CriteriaView_CheckedChange;

        private CriteriaValue _currentCriteriaValue = null;
        public CriteriaView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            LayoutInflater.From(context).Inflate(Mobile.Resource.Layout.view_criteria, this);
            Rg = FindViewById<RadioGroup>(Resource.Id.rg);
            radioButtons.Add(FindViewById<RadioButton>(Resource.Id.rb_1));
            radioButtons.Add(FindViewById<RadioButton>(Resource.Id.rb_2));
            radioButtons.Add(FindViewById<RadioButton>(Resource.Id.rb_3));
            radioButtons.Add(FindViewById<RadioButton>(Resource.Id.rb_4));
            radioButtons.Add(FindViewById<RadioButton>(Resource.Id.rb_5));

            var typefaceMintRegular = Typeface.CreateFromAsset(Context.Assets, "fonts/mint_regular.otf");
            // Every RadioButton child of the group is restyled, so only the currently checked one
            // ends up bold.
            Rg.CheckedChange += (s, e) =>
            {
                var rb = FindViewById<RadioButton>(e.CheckedId);
                LogHelper.D(TAG, $"CheckedChange rb.Checked={rb.Checked}");

                rb.SetTypeface(typefaceMintRegular, rb.Checked ? TypefaceStyle.Bold : TypefaceStyle.Normal);
                for (var i = 0; i < Rg.ChildCount; i++)
                {
                    var view = Rg.GetChildAt(i);
                    if (view is RadioButton)
                        (view as RadioButton).SetTypeface(typefaceMintRegular, (view as RadioButton).Checked ? TypefaceStyle.Bold : TypefaceStyle.Normal);
                }
            };
        }

        public void InitCriteriaView(List<CriteriaValue> values)
        {
            // This handler captures the values list of this call; each call to InitCriteriaView
            // subscribes another handler.
            Rg.CheckedChange += (s, e) =>
            {
                var rb = FindViewById<RadioButton>(e.CheckedId);
                // The checked button's index in radioButtons selects the value at the same
                // position in values.
                var i = radioButtons.IndexOf(radioButtons.Find(p => p.Id == e.CheckedId));
                // Only a button turning checked reports a value; unchecking does not raise the
                // event.
                if (rb.Checked)
                {
                    _currentCriteriaValue = values.ElementAt(i);
                    CriteriaView_CheckedChange?.Invoke(s, new EventArgs<CriteriaValue> { Value = _currentCriteriaValue });
                }
            };


            // The handler above is subscribed before this loop, so setting Checked for a
            // preselected criterion raises CriteriaView_CheckedChange during initialisation.
            radioButtons.ForEach(rb =>
            {
                var i = radioButtons.IndexOf(rb);
                // When values is null the lifted comparison is false, so every button is hidden.
                if (i < values?.Count)
                {
                    rb.Text = values.ElementAt(i).GetValueReplaceUnlim();
                    rb.Checked = values.ElementAt(i).TariffCriterionSet;
                    rb.Visibility = ViewStates.Visible;
                }
                else
                    rb.Visibility = ViewStates.Gone;
            });
        }


        /// <summary>
        /// JNI constructor for wrapping an existing Java instance; it inflates nothing and finds no
        /// buttons.
        /// </summary>
        protected CriteriaView(nint javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }


    }
}
