using System.Collections.Generic;

namespace Calvanix.LANNORIA.Mobile.Models
{
    /// <summary>
    /// One criterion of a plan with its values; an option criterion is a switch, others a choice.
    /// </summary>
    public class Criteria
    {
        public string TariffCriterionName { get; set; }
        public bool TariffCriterionOption { get; set; }
        public List<CriteriaValue> CriteriaValues { get; set; }
    }
}
