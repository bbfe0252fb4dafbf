/*
 * Holds one perception score: the set, measurement and geometry it belongs to, with Lab values
 * plus the chroma and hue taken from them. Setters are protected, so outside code only reads
 * values that the constructor filled in.
 */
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

        public Perception(Int32 Set, Int32 MeasurementID, Int32 Geometry, Lab LabData)
        {
            this.Set = Set;
            this.MeasurementID = MeasurementID;
            this.Geometry = Geometry;

            this.L = LabData.L;
            this.a = LabData.a;
            this.b = LabData.b;

            // C and h come from the LCh form of the same reading, not from the a and b stored
            // here.
            LCh cha = LabData.LCh;

            this.C = cha.C;
            this.h = cha.h;
        }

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
