/*
 * Turns a RuleFlags bit set into readable messages, one per recognised flag. The messages are
 * produced lazily, so nothing runs until the result is enumerated.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
	public static class RuleFlagsExtensions
	{
		public static IEnumerable<string> ToTexts(this RuleFlags ruleFlags, string noRuleText = "No rule violated")
		{
			// A zero value yields only noRuleText, which callers can replace, and yield break
			// skips every flag test.
			if ((int)ruleFlags == 0) { yield return noRuleText; yield break; }
			// Each test needs all bits of its flag, so a composite flag matches only when fully
			// set. Messages follow this fixed order regardless of bit values, and set bits with no
			// test here produce no text.
			if ((ruleFlags & RuleFlags.UseInorganicPigmentsForSmallAdjustments) == RuleFlags.UseInorganicPigmentsForSmallAdjustments) yield return "Use inorganic pigments for small adjustments";
			if ((ruleFlags & RuleFlags.AvoidTransparentPigments) == RuleFlags.AvoidTransparentPigments) yield return "Avoid transparent pigments";
			if ((ruleFlags & RuleFlags.RiskForBronzing) == RuleFlags.RiskForBronzing) yield return "Risk for bronzing";
			if ((ruleFlags & RuleFlags.SoftLabConstraintNotOk) == RuleFlags.SoftLabConstraintNotOk) yield return "Soft lab constraint not OK";
			if ((ruleFlags & RuleFlags.ComplementaryTonerCombination) == RuleFlags.ComplementaryTonerCombination) yield return "Complementary toner combination";
			if ((ruleFlags & RuleFlags.HidingNotOk) == RuleFlags.HidingNotOk) yield return "Hiding not OK";
			if ((ruleFlags & RuleFlags.ColorimetricFiltersNotOk) == RuleFlags.ColorimetricFiltersNotOk) yield return "Colorimetric filters not OK";
			if ((ruleFlags & RuleFlags.ErrorInOptimization) == RuleFlags.ErrorInOptimization) yield return "Error in optimization";
			if ((ruleFlags & RuleFlags.HardConstraintNotOk) == RuleFlags.HardConstraintNotOk) yield return "Hard constraint not OK";
			if ((ruleFlags & RuleFlags.AvoidOpaquePigments) == RuleFlags.AvoidOpaquePigments) yield return "Avoid opaque pigments";
			if ((ruleFlags & RuleFlags.EffectSetMismatch) == RuleFlags.EffectSetMismatch) yield return "Effect set mismatch";
			if ((ruleFlags & RuleFlags.AvoidMixingMetallicsWithBigCoarsenessDifference) == RuleFlags.AvoidMixingMetallicsWithBigCoarsenessDifference) yield return "Avoid mixing metallics with big difference in coarseness";
		}
	}
}
