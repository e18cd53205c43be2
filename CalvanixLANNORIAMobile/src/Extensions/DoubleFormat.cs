/*
 * One numeric display style, Temperature, with the value 0.
 */
namespace Calvanix.LANNORIA.Mobile.Extensions
{
  public enum DoubleFormat
  {
    Temperature
  }
}
