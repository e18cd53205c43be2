/*
 * Holds a settable list of services grouped by category and a flat, read-only AllServices
 * sequence, with an asynchronous RefreshAsync that can be cancelled.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IServiceListViewModel
  {
    List<Category<Service>> AllServicesByCategory { get; set; }

    IEnumerable<Content<Service>> AllServices { get; }

    Task RefreshAsync(CancellationToken cancellationToken = default);
  }
}
