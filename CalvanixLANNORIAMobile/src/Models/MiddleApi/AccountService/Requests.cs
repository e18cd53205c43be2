/*
 * Request bodies for the linked-number calls, which link a number together with PassAdditional,
 * rename it or unlink it; each names the main number in MsisdnMain and the linked one in
 * MsisdnAdditional.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
    public class RequestSetBundleAccount
    {
        public string MsisdnMain { get; set; }
        public string MsisdnAdditional { get; set; }
        public string PassAdditional { get; set; }
    }

    public class RequestUpdateNameAccount
    {
        public string MsisdnMain { get; set; }
        public string MsisdnAdditional { get; set; }
        public string NameAccountAdditional { get; set; }
    }

    public class RequestDeleteAccount
    {
        public string MsisdnMain { get; set; }
        public string MsisdnAdditional { get; set; }
    }
}
