/*
 * Activation states numbered 0 to 5; CanBeActivated is the default value.
 */
namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public enum ActivationStatus
  {
    CanBeActivated,
    CannotBeActivated,
    CannotBeActivatedWithUserPlan,
    Activated,
    AlwaysOn,
    Pending
  }
}
