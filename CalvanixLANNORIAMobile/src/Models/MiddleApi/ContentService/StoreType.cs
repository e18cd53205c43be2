/*
 * Combinable store kinds as bit flags; All is 7, the union of all three.
 */
using System;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
  [Flags]
  public enum StoreType
  {
    None = 0,
    PartnerStore = 1,
    MiniStore = 2,
    Store = 4,
    All = PartnerStore | MiniStore | Store
  }
}
