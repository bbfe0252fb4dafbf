using System;
using System.Collections.Generic;
using System.Reflection;

namespace SELROTEC.GALMEREX.Fractal.AM6i.CVD
{
    /// <summary>
    /// Just for assinging 
    /// The classes that implement this class must implement the relevant classes.
    /// </summary>
    public abstract class ColorGroupRange
    {
        /// <summary>
        /// Any bound left unassigned stays null. Each subclass's IsMatch must call only the
        /// validators whose bounds its constructor set.
        /// </summary>
        public Bounds XYChromaticity
        {
            get;
            protected set;
        }

        public Bounds XYAngle
        {
            get;
            protected set;
        }

        public Bounds LightnessBounds
        {
            get;
            protected set;
        }

        public Bounds HueBounds
        {
            get;
            protected set;
        }

        public Bounds ChromaBounds
        {
            get;
            protected set;
        }

        /// <summary>
        /// Validator that validates the XY Chromaticity
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the validation is succesful</returns>
        protected bool ValidateXYChromaticity(XYCalculation request)
        {
            // The two chromaticity offsets are summed, not tested separately. For example, offsets
            // 0.01 and -0.01 sum to 0.
            return XYChromaticity.InBounds(request.XChromaticity + request.YChromaticity);
        }

        /// <summary>
        /// Validator that validates the XY angle
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the validation is succesful</returns>
        protected bool ValidateXYAngle(XYCalculation request)
        {
            return XYAngle.InBounds(request.XYAngle);
        }

        /// <summary>
        /// Validator that validates the lightness
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the validation is succesful</returns>
        protected bool ValidateLightness(XYCalculation request)
        {
            return LightnessBounds.InBounds(request.LCh.L);
        }

        /// <summary>
        /// Validator that validates the chroma
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the validation is succesful</returns>
        protected bool ValidateChroma(XYCalculation request)
        {
            return ChromaBounds.InBounds(request.LCh.C);
        }

        /// <summary>
        /// Validatior that validates the hue
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the validation is succesful</returns>
        protected bool ValidateHue(XYCalculation request)
        {
            // Hue is compared as a plain number, so a range does not wrap around 0 or 360.
            return HueBounds.InBounds(request.LCh.h);
        }

        /// <summary>
        /// Implementations combine their validators with &amp;&amp;. Later bounds are not read once
        /// an earlier one fails.
        /// </summary>
        public abstract bool IsMatch(XYCalculation request);

        public abstract CVDColorGroup Group
        {
            get;
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupNeutral : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupNeutral()
        {
            // Only the offset sum is tested. Any colour whose offset sum is exactly zero is
            // neutral, whatever its lightness or chroma.
            this.XYChromaticity = new BoundsValidatorTypeIsEqual(0);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.Neutral;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupNeutral1 : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupNeutral1()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            // Under this name, chroma must lie strictly between 0 and 5 for a near-neutral colour.
            this.ChromaBounds = new BoundsValidatorTypeMoreThanLessThan(0, 5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateChroma(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.Neutral;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupNeutral2 : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupNeutral2()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            // Light colours above L 70 may have chroma up to 13 and still count as neutral.
            this.LightnessBounds = new BoundsValidatorTypeMoreThan(70);
            this.ChromaBounds = new BoundsValidatorTypeMoreThanLessThan(0, 13);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateLightness(request)
                && ValidateChroma(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.Neutral;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupBrownRed : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupBrownRed()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            // This angle range is the same as ColorGroupOrangeRed's. It differs only by the added
            // lightness, hue and chroma limits, so which group wins depends on list order.
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThan(5.5, 8.5);
            this.LightnessBounds = new BoundsValidatorTypeMoreThanLessThan(0, 61);
            this.HueBounds = new BoundsValidatorTypeMoreThanLessThan(25, 80);
            this.ChromaBounds = new BoundsValidatorTypeMoreThanLessThan(5, 44);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request)
                && ValidateLightness(request)
                && ValidateChroma(request)
                && ValidateHue(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.BrownRed;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupBrown : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupBrown()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            // This angle range is shared with ColorGroupOrange. The limits below narrow it to
            // dark, moderately chromatic colours.
            this.XYAngle = new BoundsValidatorTypeMoreThanEqualLessThanEqual(8.5, 34.5);
            this.LightnessBounds = new BoundsValidatorTypeMoreThanLessThan(0, 61);
            this.HueBounds = new BoundsValidatorTypeMoreThanLessThan(25, 80);
            this.ChromaBounds = new BoundsValidatorTypeMoreThanLessThan(5, 44);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request)
                && ValidateLightness(request)
                && ValidateChroma(request)
                && ValidateHue(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.Brown;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupBrownYellow : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupBrownYellow()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            // This angle range is shared with ColorGroupOrangeYellow, with the same extra limits
            // as the other brown groups.
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(34.5, 37.5);
            this.LightnessBounds = new BoundsValidatorTypeMoreThanLessThan(0, 61);
            this.HueBounds = new BoundsValidatorTypeMoreThanLessThan(25, 80);
            this.ChromaBounds = new BoundsValidatorTypeMoreThanLessThan(5, 44);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request)
                && ValidateLightness(request)
                && ValidateChroma(request)
                && ValidateHue(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.BrownYellow;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupOrangeRed : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupOrangeRed()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThan(5.5, 8.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.OrangeRed;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupOrange : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupOrange()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanEqualLessThanEqual(8.5, 34.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request) && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.Orange;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupOrangeYellow : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupOrangeYellow()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(34.5, 37.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.OrangeYellow;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupYellowOrange : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupYellowOrange()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThan(37.5, 40.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.YellowOrange;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupYellow : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupYellow()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanEqualLessThanEqual(40.5, 55);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.Yellow;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupYellowGreen : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupYellowGreen()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(55, 58);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.YellowGreen;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupGreenYellow : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupGreenYellow()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(58, 61);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.GreenYellow;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupGreen : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupGreen()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(61, 192);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.Green;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupGreenBlue : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupGreenBlue()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(192, 195);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.GreenBlue;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupBlueGreen : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupBlueGreen()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(195, 198);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.BlueGreen;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupBlue : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupBlue()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanEqualLessThanEqual(198, 229.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.Blue;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupBluePurple : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupBluePurple()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(229.5, 232.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.BluePurple;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupPurpleBlue : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupPurpleBlue()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            // This range lies just below ColorGroupPurple's range of 235.5 to 287.5, so the two
            // do not overlap.
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThan(232.5, 235.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.PurpleBlue;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupPurple : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupPurple()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            // This range starts where ColorGroupPurpleBlue ends and does not overlap it.
            this.XYAngle = new BoundsValidatorTypeMoreThanEqualLessThanEqual(235.5, 287.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.Purple;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupPurpleRed : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupPurpleRed()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(287.5, 290.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);}

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.PurpleRed;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupRedPurple : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupRedPurple()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(290.5, 293.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.RedPurple;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupRed : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupRed()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            // The angle is always below 360, so this range covers everything above 293.5 up to the
            // wrap.
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(293.5, 360);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.Red;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupRed1 : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupRed1()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            // Together with ColorGroupRed, this covers both sides of the 0/360 wrap and reports
            // the same Red group. An angle of exactly 0 falls in this range.
            this.XYAngle = new BoundsValidatorTypeMoreThanEqualLessThanEqual(0, 2.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.Red;
            }
        }
    }

    /// <summary>
    /// Class that matches a color group.
    /// Class can be found via Reflection
    /// </summary>
    public sealed class ColorGroupRedOrange : ColorGroupRange
    {
        /// <summary>
        /// Constructor that sets the bounds
        /// </summary>
        public ColorGroupRedOrange()
        {
            this.XYChromaticity = new BoundsValidatorTypeIsNotEqual(0);
            this.XYAngle = new BoundsValidatorTypeMoreThanLessThanEqual(2.5, 5.5);
        }

        /// <summary>
        /// Check if the XYCalculation matches the ranges
        /// </summary>
        /// <param name="request">XYCalculation</param>
        /// <returns>Return true if the bounds are valid</returns>
        public override bool IsMatch(XYCalculation request)
        {
            return ValidateXYChromaticity(request)
                && ValidateXYAngle(request);
        }

        /// <summary>
        /// Part of the CVD color group
        /// </summary>
        public override CVDColorGroup Group
        {
            get
            {
                return CVDColorGroup.RedOrange;
            }
        }
    }

    /// <summary>
    /// Assigns a CVD colour group by trying every ColorGroupRange subclass in turn.
    /// </summary>
    public class CVDColorGroupFinder
    {
        /// <summary>
        /// Specific color group range.
        /// All classes within this library will be filled.
        /// </summary>
        private static readonly List<ColorGroupRange> colorGroupList = GetClasses<ColorGroupRange>();

        /// <summary>
        /// Find the CVD color group the XYZ belongs to
        /// </summary>
        /// <param name="xyz">XYZ</param>
        /// <returns>Assigned CVD color group</returns>
        public static CVDColorGroup FindColorGroup(XYZ xyz)
        {
            if (xyz == null)
            {
                throw new ArgumentNullException("xyz");
            }

            // Throws if the XYZ was not computed for D65 with the 10° observer.
            var xyCalc = new XYCalculation(xyz);

            // Find via reflection
            return colorGroupList
                .Find(c => c.IsMatch(xyCalc))
                .Group;
        }

        /// <summary>
        /// Gets the classes within this assembly
        /// that derive from <typeparamref name="T"/> 
        /// </summary>
        /// <typeparam name="T">T is a CVD class</typeparam>
        /// <returns>List of CVD classes that match</returns>
        private static List<T> GetClasses<T>()
        {
            var list = new List<T>();
            var asm = Assembly.GetExecutingAssembly();
            foreach (var t in asm.GetTypes())
            {
                // Only types in this assembly are scanned. Abstract subclasses would also pass
                // this test, and CreateInstance would fail on them.
                if (t.IsSubclassOf(typeof(T)))
                {
                    list.Add((T)asm.CreateInstance(
                        t.FullName));
                }
            }
            return list;
        }
    }
}
