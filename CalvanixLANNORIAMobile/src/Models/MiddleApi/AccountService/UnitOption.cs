namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
    /// <summary>
    /// Values of the Options of a package or resource balance.
    /// </summary>
    public enum UnitOption
    {
        RemainingBalance = 1
    }
}
