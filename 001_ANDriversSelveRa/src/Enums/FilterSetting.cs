/*
 * Filter positions exposed by ISelveRaStatus.Filter, from no filtering to three cutoffs.
 */
namespace AN.Drivers.SelveRa.Enums
{
    public enum FilterSetting
    {
        NoFiltering, Cutoff400nm,
        Cutoff420nm,
        Cutoff460nm,
        CalibratorPosition,
        Unknown
    }
}
