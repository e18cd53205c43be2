namespace Calvanix.LANNORIA.Mobile.Models
{
    /// <summary>
    /// Body of a rejected request.
    /// </summary>
    public class Failure
    {
        public string Reason { get; set; }
    }
}
