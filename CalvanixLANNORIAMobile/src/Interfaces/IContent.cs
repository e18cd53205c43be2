/*
 * Lets a content item carry an HTTP status code alongside its data.
 */
using System.Net;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IContent
  {
    HttpStatusCode StatusCode { get; set; }
  }
}
