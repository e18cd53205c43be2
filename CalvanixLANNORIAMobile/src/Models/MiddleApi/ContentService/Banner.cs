/*
 * Metadata of a banner item: the URL it points to.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class Banner
    {
        public string LinkUrl { get; set; }
    }
}
