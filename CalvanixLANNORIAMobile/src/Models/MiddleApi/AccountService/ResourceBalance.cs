using System;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
    public class ResourceBalance
    {
        public UnitType UnitType { get; set; }
        /// <summary>
        /// -1 means unlimited; traffic is in megabytes.
        /// </summary>
        public double Value { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public DisplayType DisplayType { get; set; }
    }
}
