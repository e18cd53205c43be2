/*
 * Text display styles for phones and names, numbered 0 to 4.
 */
namespace Calvanix.LANNORIA.Mobile.Extensions
{
  public enum StringFormat
  {
    TelephoneNumber,
    MultilinePersonalName,
    PhoneNumberInternational,
    PhoneWithoutWhiteSpaces,
    PlusPhone
  }
}
