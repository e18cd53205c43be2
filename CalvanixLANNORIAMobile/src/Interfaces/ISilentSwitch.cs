/*
 * Sets a switch's checked state through SetSilently; the @ in @checked escapes the C# keyword.
 */
namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface ISilentSwitch
  {
    void SetSilently(bool @checked);
  }
}
