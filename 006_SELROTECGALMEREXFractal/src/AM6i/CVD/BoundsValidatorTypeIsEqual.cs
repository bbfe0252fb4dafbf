/*
 * Defines comparison tests on doubles. The abstract Bounds exposes InBounds, and two abstract
 * bases store either one threshold or a min and max pair, refusing NaN when constructed. The
 * concrete classes compare a tested value against the single threshold by equality, inequality, or
 * strict or inclusive order. A bound is built once and then queried with InBounds any number of
 * times.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.AM6i.CVD
{
    public abstract class Bounds
    {
        public abstract bool InBounds(double value);
    }

    public abstract class BoundsSingle : Bounds
    {
        private readonly double value;

        public double Value
        {
            get
            {
                return this.value;
            }
        }

        protected BoundsSingle(double value)
        {
            // Every comparison with NaN is false, so a NaN threshold would make the ordering tests
            // and equality reject every value.
            if (double.IsNaN(value))
            {
                throw new ArgumentException("The bound value is not a number", "value");
            }

            this.value = value;
        }
    }

    public abstract class BoundsMinMax : Bounds
    {
        private readonly double min;
        private readonly double max;

        public double Min
        {
            get
            {
                return this.min;
            }
        }

        public double Max
        {
            get
            {
                return this.max;
            }
        }

        protected BoundsMinMax(double min, double max)
        {
            // Only NaN is refused here, so infinities are accepted and min and max are stored as
            // given.
            if (double.IsNaN(min))
            {
                throw new ArgumentException("The min value is not a number", "min");
            }
            if (double.IsNaN(max))
            {
                throw new ArgumentException("The max value is not a number", "max");
            }
            this.min = min;
            this.max = max;
        }
    }



    public class BoundsValidatorTypeIsEqual : BoundsSingle
    {
        public BoundsValidatorTypeIsEqual(double value)
            : base(value)
        { }

        public override bool InBounds(double value)
        {
            // This is an exact floating-point match, so a bound of 0 accepts both 0.0 and -0.0 but
            // rejects 1e-17.
            return value == base.Value;
        }
    }

    public class BoundsValidatorTypeIsNotEqual : BoundsValidatorTypeIsEqual
    {
        public BoundsValidatorTypeIsNotEqual(double value)
            : base(value)
        { }

        public override bool InBounds(double value)
        {
            // This negates the equality test, so with a bound of 0 any nonzero value passes, and
            // so does a NaN input, because NaN == 0 is false.
            return !base.InBounds(value);
        }
    }

    public class BoundsValidatorTypeLessThan : BoundsSingle
    {
        public BoundsValidatorTypeLessThan(double value)
            : base(value)
        { }

        public override bool InBounds(double value)
        {
            // The comparison is strict, so a bound of 5 rejects 5 itself, and a NaN input always
            // gives false.
            return value < base.Value;
        }
    }

    public class BoundsValidatorTypeLessThanEqual : BoundsSingle
    {
        public BoundsValidatorTypeLessThanEqual(double value)
            : base(value)
        { }

        public override bool InBounds(double value)
        {
            return value <= base.Value;
        }
    }

    public class BoundsValidatorTypeMoreThan : BoundsSingle
    {
        public BoundsValidatorTypeMoreThan(double value)
            : base(value)
        { }

        public override bool InBounds(double value)
        {
            return value > base.Value;
        }
    }

    public class BoundsValidatorTypeMoreThanEqual : BoundsSingle
    {
        public BoundsValidatorTypeMoreThanEqual(double value)
            : base(value)
        { }

        public override bool InBounds(double value)
        {
            return value >= base.Value;
        }
    }
}
