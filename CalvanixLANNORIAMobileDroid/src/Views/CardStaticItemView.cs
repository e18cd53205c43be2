/*
 * Custom RelativeLayout that inflates view_card_static_item and shows an icon with a text to its
 * right. It can be built in code from icon, text and target values, or from XML through the
 * CardStaticItemView styleable attributes. Both routes fill the fields first and then call
 * Initialize, which reads them.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class CardStaticItemView : RelativeLayout
    {
        public CardStaticItemView(Context context, int icon, string text, string target) : base(context)
        {
            _icon = icon;
            _text = text;
            _target = target;

            Initialize(context);
        }

        public CardStaticItemView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // The typed array is recycled after reading. A missing icon attribute gives 0, and
            // missing text or target gives null.
            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.CardStaticItemView);
            _icon = a.GetResourceId(Resource.Styleable.CardStaticItemView_icon, 0);
            _text = a.GetString(Resource.Styleable.CardStaticItemView_text);
            _target = a.GetString(Resource.Styleable.CardStaticItemView_target);
            a.Recycle();

            Initialize(context);
        }

        private void Initialize(Context context)
        {
            Android.Views.LayoutInflater.From(context).Inflate(Resource.Layout.view_card_static_item, this);
            _iconView = this.FindViewById<ImageView>(Resource.Id.cardStaticIcon);
            _textView = this.FindViewById<TextView>(Resource.Id.cardStaticText);

            // Places the text to the right of the icon when the inflated text view has
            // RelativeLayout params; other layout params are left unchanged.
            if (_textView.LayoutParameters is RelativeLayout.LayoutParams layoutParams)
                layoutParams.AddRule(LayoutRules.ToRightOf, Resource.Id.cardStaticIcon);

            _iconView.SetImageResource(_icon);
            _textView.Text = _text;
        }

        private ImageView _iconView;
        private TextView _textView;
        private readonly int _icon;
        private readonly string _text;
        private readonly string _target;
    }
}
