/*
 * Holds one settable plan next to a read-only sequence of all plans.
 */
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IPlanViewModel
  {
    Content<Plan> Plan { get; set; }

    IEnumerable<Content<Plan>> AllPlans { get; }
  }
}
