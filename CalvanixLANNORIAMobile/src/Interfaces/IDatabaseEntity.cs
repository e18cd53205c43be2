/*
 * Stored entity contract of a nullable id, a key and a last-access time, with Preserve keeping
 * members from linker stripping.
 */
using System;
using Android.Runtime;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  [Preserve(AllMembers = true)]
  public interface IDatabaseEntity
  {
    int? Id { get; set; }

    string Key { get; set; }

    DateTimeOffset LastAccessed { get; set; }
  }
}
