/*
 * Sends a request built by HttpRequestMessageBuilder under the chosen AuthenticationType and
 * returns the HttpResponseMessage to the caller.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Helpers;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IRequestHandler
  {
    Task<HttpResponseMessage> MakeRequestAsync(
      HttpRequestMessageBuilder request,
      AuthenticationType authenticationType,
      CancellationToken cancellationToken = default
    );
  }
}
