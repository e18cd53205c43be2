namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
    /// <summary>
    /// Answer of the linked-account calls, for success and failure alike.
    /// </summary>
    public class ResponseResult
    {
        public string Header { get; set; }
        public string Message { get; set; }
    }
}
