using System.Net;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared
{
    /// <summary>
    /// One item of the content or account API with its typed metadata.
    /// </summary>
    public class Content<T> : IContent
    {
        public long Id { get; set; }
        public long ExternalId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public int Options { get; set; }
        public T Metadata { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
