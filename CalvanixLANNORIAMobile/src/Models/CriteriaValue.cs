namespace Calvanix.LANNORIA.Mobile.Models
{
    /// <summary>
    /// One value of a plan criterion; the set value is the one the subscriber has now. The ids
    /// are what a criteria change sends.
    /// </summary>
    public class CriteriaValue
    {
        public int TariffCriterionId { get; set; }
        public string TariffCriterionName { get; set; }
        public bool TariffCriterionOption { get; set; }
        public int TariffCriterionValueId { get; set; }
        public int TariffCriterionValue { get; set; }
        public string TariffCriterionUnit { get; set; }
        public bool TariffCriterionUnlim { get; set; }
        public bool TariffCriterionSet { get; set; }

        public static string GetValueWithUnit(bool unlim, int value, string unit) => unlim ? "Безлимит" : $"{value} {unit}";

        public string GetValueWithUnit() => GetValueWithUnit(TariffCriterionUnlim, TariffCriterionValue, TariffCriterionUnit);

        /// <summary>
        /// The label of a choice: the value with its unit, or "∞" for unlimited.
        /// </summary>
        public string GetValueReplaceUnlim() => TariffCriterionUnlim ? "∞" : GetValueWithUnit();
    }
}
