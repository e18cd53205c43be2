/*
 * Groups account charges under one category, with the category's name, the total charged and the
 * services charged within it.
 */
using System.Collections.Generic;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
    /// <summary>
    /// IdCategory takes the values of CategoryType.
    /// </summary>
    public class DetailsCategory
    {
        public int IdCategory { get; set; }
        public string NameCategory { get; set; }
        public double SumCharges { get; set; }
        public List<DetailsService> DetailsServiceList { get; set; }
    }
}
