/*
 * Lets an item report its activation price as text and a nullable ActivationStatus.
 */
namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IActivatable
  {
    string ActivationPrice { get; set; }
    ActivationStatus? ActivationStatus { get; set; }
  }
}
