namespace Calvanix.LANNORIA.Mobile.Models
{
    /// <summary>
    /// A number linked to the main one (the main number itself is in the full list too).
    /// </summary>
    public class Account
    {
        public long AccountId { get; set; }
        public string PhoneAdditional { get; set; }
        public string NameAccountAdditional { get; set; }
    }
}
