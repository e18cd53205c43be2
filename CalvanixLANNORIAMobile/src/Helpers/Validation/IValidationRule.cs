/*
 * A check on a string, paired with a settable message text.
 */
namespace Calvanix.LANNORIA.Mobile.Helpers.Validation
{
  public interface IValidationRule
  {
    string Message {get; set;}
    bool IsTrueFor(string value);
  }
}
