/*
 * Exposes a settable category as a plain string.
 */
namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface ICategorizable
  {
    string Category { get; set; }
  }
}
