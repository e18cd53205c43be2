/*
 * Exposes a settable flag that tells whether a refresh is in progress.
 */
namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IRefreshable
  {
    bool IsRefreshing { get; set; }
  }
}
