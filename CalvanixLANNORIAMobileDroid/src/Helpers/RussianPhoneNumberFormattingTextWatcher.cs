using Android.Telephony;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    /// <summary>
    /// Formats a phone number as it is typed by the Russian numbering rules.
    /// </summary>
    public class RussianPhoneNumberFormattingTextWatcher : PhoneNumberFormattingTextWatcher
    {
        public RussianPhoneNumberFormattingTextWatcher() : base("RU")
        {
        }
    }
}
