namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    /// <summary>
    /// The item's ExternalId is its LinkType.
    /// </summary>
    public class Link
    {
        public string LinkUrl { get; set; }
    }
}
