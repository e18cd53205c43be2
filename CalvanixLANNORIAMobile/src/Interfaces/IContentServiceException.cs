/*
 * Lets an exception carry the ContentServiceEntity it concerns.
 */
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IContentServiceException
  {
    ContentServiceEntity ContentServiceEntity { get; set; }
  }
}
