/*
 * Bit flags for terminal kinds; All is 3, with both bits set.
 */
using System;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
  [Flags]
  public enum TerminalType
  {
    None = 0,
    SurchargeFree = 0x1,
    Surcharge = 0x2,
    All = SurchargeFree | Surcharge
  }
}
