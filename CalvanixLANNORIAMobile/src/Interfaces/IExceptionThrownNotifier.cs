/*
 * Exposes the text of a thrown exception as a settable string.
 */
namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IExceptionThrownNotifier
  {
    string ExceptionThrown { get; set; }
  }
}
