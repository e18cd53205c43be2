using System.Collections.Generic;
using System.Net;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared
{
    /// <summary>
    /// One page of items; Total is the count of all items on the server.
    /// </summary>
    public class ContentList<T> : IContent
    {
        public List<Content<T>> List { get; set; }
        public int Page { get; set; }
        public long Total { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
