/*
 * Authentication schemes for a request; None is 0, the default value.
 */
namespace Calvanix.LANNORIA.Mobile.Helpers
{
  public enum AuthenticationType
  {
    None,
    ApiKey,
    Bearer
  }
}
