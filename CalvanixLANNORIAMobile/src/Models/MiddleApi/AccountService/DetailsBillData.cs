/*
 * Detail of a bill: the total of all charges and the charges grouped by category.
 */
using System.Collections.Generic;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
    public class DetailsBillData
    {
        public double SumCharges { get; set; }
        public List<DetailsCategory> DetailsCategoryList { get; set; }
    }
}
