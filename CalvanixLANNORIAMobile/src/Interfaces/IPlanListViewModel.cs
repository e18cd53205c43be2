/*
 * A view model holding a settable list of plans, each wrapped in Content, with an asynchronous
 * RefreshAsync that can be cancelled.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IPlanListViewModel
  {
    List<Content<Plan>> Plans { get; set; }

    Task RefreshAsync(CancellationToken cancellationToken = default);
  }
}
