/*
 * Outcome of a content-service action, as a numeric code with a message for it.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    /// <summary>
    /// ResultCode 0 means success.
    /// </summary>
    public class ActionResult
    {
        public int ResultCode { get; set; }
        public string ResultMessage { get; set; }
    }
}
