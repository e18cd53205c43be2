/*
 * Loads links asynchronously in two variants; Get is synchronous and reads one link by its
 * LinkType key.
 */
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface ILinkService
  {
    Task LoadAsync(CancellationToken cancellationToken = default);

    Task LoadSafelyAsync(CancellationToken cancellationToken = default);

    string Get(LinkType key);
  }
}
