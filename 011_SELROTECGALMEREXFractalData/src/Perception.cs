using System;

namespace SELROTEC.GALMEREX.Fractal.Data
{
    /// <summary>
    /// A database entity for perception scores
    /// </summary>
    public class Perception
    {
        public Perception()
        {
        }

        /// <summary>
        /// Stores the L, a and b values of the given colour together with the C and h values of its
        /// LCh form, so that these values can be read without converting the colour again.
        /// </summary>
        public Perception(Int32 set, Int32 measurementID, Int32 geometry, Lab lab)
        {
            this.Set = set;
            this.MeasurementID = measurementID;
            this.Geometry = geometry;

            this.L = lab.L;
            this.a = lab.a;
            this.b = lab.b;

            LCh cha = lab.LCh;

            this.C = cha.C;
            this.h = cha.h;
        }

        /// <summary>
        /// Setters are protected, so a stored score is set only by the constructor or by the data
        /// layer when it is loaded.
        /// </summary>
        public Int32 Set { get; protected set; }
        public Int32 MeasurementID { get; protected set; }
        public Int32 Geometry { get; protected set; }
        
        public Double L { get; protected set; }
        public Double a { get; protected set; }
        public Double b { get; protected set; }
        public Double C { get; protected set; }
        public Double h { get; protected set; }
    }
}
