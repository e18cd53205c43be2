/*
 * Text view that takes HTML through its Text property and makes the clickable spans in the result
 * respond to touch. The Text setter decodes HTML entities, parses the markup into spans and trims
 * surrounding whitespace with Trim. OnTouchEvent maps a touch point to a character offset and
 * fires the first clickable span found there.
 */
using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Text;
using Android.Util;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Extensions;
using System.Linq;
using Java.Lang;
using Android.Text.Style;
using Android.Views;
using Java.Interop;
using Android.OS;
using System.Net;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class SpannableTextView : AppCompatTextView
    {
        public new string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                // A value that counts as missing by IsMissing clears the text instead of being
                // parsed.
                if (value.IsMissing())
                {
                    base.Text = string.Empty;

                    return;
                }

                var text = WebUtility.HtmlDecode(value);
#pragma warning disable CS0618 // Для более ранних операционных систем
                var formattedText = Build.VERSION.SdkInt >= BuildVersionCodes.N
                                        ? Html.FromHtml(text, FromHtmlOptions.ModeLegacy)
                                        : Html.FromHtml(text);
#pragma warning restore CS0618

                SetText(Trim(formattedText, 0, formattedText.Length()), BufferType.Spannable);
            }
        }

        public SpannableTextView(Context context, IAttributeSet attrs) : 
            base(context, attrs)
        {
        }
       
        public override bool OnTouchEvent(MotionEvent e)
        {
            MotionEventActions action = e.Action;

            // Only Down and Up are handled, and only when the text carries spans; other touches
            // return false without calling the base handler.
            if ((action == MotionEventActions.Down || action == MotionEventActions.Up) && TextFormatted is ISpanned spanned)
            {
                int touchX = (int)e.GetX();
                int touchY = (int)e.GetY();

                // Touch coordinates are shifted by padding and scroll into layout coordinates
                // before the line and offset are looked up.
                int textX = touchX - TotalPaddingLeft;
                int textY = touchY - TotalPaddingTop;

                int layoutX = textX + ScrollX;
                int layoutY = textY + ScrollY;

                Layout layout = Layout;
                int offset = layout.GetOffsetForHorizontal(layout.GetLineForVertical(layoutY), layoutX);

                ClickableSpan[] links = spanned.GetSpans(offset, offset, Class.FromType(typeof(ClickableSpan)))
                                                               .Select(x => x as ClickableSpan)
                                                               .Where(x => x != null)
                                                               .ToArray();
                // Down over a link is consumed without action so that the matching Up is
                // delivered; Up fires the first link at that offset.
                if (links.Any())
                {
                    if (action == MotionEventActions.Up)
                        links[0].OnClick(this);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves start forward and end backward past whitespace and keeps the spans of the
        /// remaining range; e.g. "  ab " with 0 and 5 gives 2 to 4, which is "ab".
        /// </summary>
        public static Java.Lang.ICharSequence Trim(ISpanned s, int start, int end)
        {
            while (start < end && Character.IsWhitespace(s.CharAt(start)))
            {
                ++start;
            }

            while (end > start && Character.IsWhitespace(s.CharAt(end - 1)))
            {
                --end;
            }

            return s.SubSequenceFormatted(start, end);
        }
    }
}
