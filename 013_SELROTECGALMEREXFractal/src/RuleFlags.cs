/*
 * Twelve combinable rule and failure flags, each a distinct power of two from 0x1 to 0x800, so any
 * set fits in one value.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal {
  [ Flags ]
  public enum RuleFlags {
    /// <summary>
    /// None is zero, so test membership with (value &amp; flag) != 0; HasFlag(None) is true for
    /// every value.
    /// </summary>
    None                                                  = 0x00000000,
    UseInorganicPigmentsForSmallAdjustments               = 0x00000001,
    AvoidTransparentPigments                              = 0x00000002,
    RiskForBronzing                                       = 0x00000004,
    SoftLabConstraintNotOk                                = 0x00000008,
    ComplementaryTonerCombination                         = 0x00000010,
    HidingNotOk                                           = 0x00000020,
    ColorimetricFiltersNotOk                              = 0x00000040,
    ErrorInOptimization                                   = 0x00000080,
    /// <summary>
    /// Example: HidingNotOk | HardConstraintNotOk gives 0x20 | 0x100 = 0x120.
    /// </summary>
    HardConstraintNotOk                                   = 0x00000100,
    AvoidOpaquePigments                                   = 0x00000200,
    EffectSetMismatch                                     = 0x00000400,
    AvoidMixingMetallicsWithBigCoarsenessDifference       = 0x00000800
  };
}
