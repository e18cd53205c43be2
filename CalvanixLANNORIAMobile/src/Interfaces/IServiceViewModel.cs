/*
 * Holds one service and all services; RefreshAsync takes both the service id and the external id,
 * the two keys that IAccountService lookups use.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IServiceViewModel
  {
    Content<Service> Service { get; set; }

    IEnumerable<Content<Service>> AllServices { get; }
    
    Task RefreshAsync(
      long serviceId,
      long serviceExternalId,
      CancellationToken cancellationToken = default
    );
  }
}
