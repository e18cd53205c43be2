/*
 * One prepaid package of the subscriber: its type and name, initial and remaining amounts, an
 * unlimited flag, expiry date, display type and options value.
 */
using System;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;

namespace Calvanix.LANNORIA.Mobile.Models
{
    public class Package
    {
        public PackageType Type { get; set; }
        public string Name { get; set; }
        public double InitialValue { get; set; }
        public double RemainingValue { get; set; }
        public bool IsUnlimited { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public DisplayType DisplayType { get; set; }
        /// <summary>
        /// A UnitOption value.
        /// </summary>
        public int Options { get; set; }
    }
}
