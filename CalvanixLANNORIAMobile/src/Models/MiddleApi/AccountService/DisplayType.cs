/*
 * Display styles; Text is explicitly 0, which also makes it the default value.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
  public enum DisplayType
  {
    Text = 0,
    Circular,
    Line
  }
}
