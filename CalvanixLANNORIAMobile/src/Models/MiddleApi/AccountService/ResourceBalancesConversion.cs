namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
    /// <summary>
    /// Mode 1 turns minutes into traffic, mode 2 traffic into minutes; Enabled is 0 or 1.
    /// </summary>
    public class ResourceBalancesConversion
    {
        public int Mode { get; set; }
        public int Value { get; set; }
        public int Enabled { get; set; }
        public string TextValue { get; set; }
    }
}
