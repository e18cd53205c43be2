/*
 * A view model exposing a settable Username string.
 */
namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IUserViewModel
  {
    string Username { get; set; }
  }
}
