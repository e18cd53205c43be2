/*
 * Posts a Feedback record and returns an OperationResult; the call can be cancelled by token.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.FeedbackService;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IFeedbackService
  {
    Task<OperationResult> PostAsync(Feedback feedback, CancellationToken cancellationToken = default);
  }
}
