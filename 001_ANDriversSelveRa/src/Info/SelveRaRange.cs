/*
 * Describes a wavelength range by a step of 10 or 20 nm and a width of 400 to 700 nm or 360 to 750
 * nm. From these it derives the interval, the start and end wavelengths and the number of sample
 * points.
 */
using System;

namespace AN.Drivers.SelveRa.Info
{
    public class SelveRaRange
    {
        #region Constructors

        /// <summary>
        /// Leaves Step and Width at their zero values, 10 nm and 400 to 700 nm.
        /// </summary>
        public SelveRaRange()
        {
        }

        public SelveRaRange(RangeStep step, RangeWidth width)
        {
            if (step == RangeStep.w20nm && width == RangeWidth.w360to750)
            {
                throw new ArgumentException("Invalid Step and Width combination");
            }

            Step = step;
            Width = width;
        }

        #endregion
        #region Properties

        public enum RangeStep
        {
            w10nm = 0,
            w20nm = 1
        };

        public enum RangeWidth
        {
            w400to700 = 0,
            w360to750 = 1
        };

        public RangeStep Step { get; set; }

        public RangeWidth Width { get; set; }

        public int Interval
        {
            get
            {
                // Any Step outside the two members falls back to 10.
                var interval = 10;

                switch (Step)
                {
                    case RangeStep.w10nm:
                        interval = 10;
                        break;
                    case RangeStep.w20nm:
                        interval = 20;
                        break;
                }

                return interval;
            }
        }

        public int Start
        {
            get
            {
                var start = 400;

                switch (Width)
                {
                    case RangeWidth.w400to700:
                        start = 400;
                        break;
                    case RangeWidth.w360to750:
                        start = 360;
                        break;
                }

                return start;
            }
        }

        public int End
        {
            get
            {
                var end = 700;

                switch (Width)
                {
                    case RangeWidth.w400to700:
                        end = 700;
                        break;
                    case RangeWidth.w360to750:
                        end = 750;
                        break;
                }

                return end;
            }
        }

        public int Count
        {
            // Counts both end points: 400 to 700 nm gives 31 points at 10 nm and 16 at 20 nm, and
            // 360 to 750 nm gives 40 at 10 nm.
            get { return ((End - Start) / Interval) + 1; }
        }

        #endregion
    }
}
