/*
 * Computes tristimulus values by weighting each reflectance value with the matching GetWeights row
 * and summing. Each sum is then divided by the total of its row to give the normalised values that
 * Lab uses. A second constructor accepts precomputed values.
 */
using System;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.ColorCalculations
{
    public class XYZ
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Xnorm { get; }
        public double Ynorm { get; }
        public double Znorm { get; }

        public XYZ(ReflectionInfo info, double gloss = 0.032)
        {
            var weights = info.GetWeights();
            var xyz = new double[3];
            // The gloss offset applies only when the absolute resulting angle is 8; every other
            // angle uses 0.
            var glossComponent = Math.Abs(info.ResultingAngle) == 8 ? gloss : 0;
            for (var index = 0; index < xyz.Length; index++)
            {
                for (var i = 0; i < info.ReflectionValues.Count; i++)
                {
                    // The gloss offset is subtracted from the reflectance before weighting.
                    xyz[index] += weights[index][i] * (info.ReflectionValues[i]-glossComponent);
                }
            }

            X = xyz[0];
            Y = xyz[1];
            Z = xyz[2];
            // Dividing by the row sum means a reflectance of 1 at every step gives a normalised
            // value of 1.
            Xnorm = xyz[0] / System.Linq.Enumerable.Sum(weights[0]);
            Ynorm = xyz[1] / System.Linq.Enumerable.Sum(weights[1]);
            Znorm = xyz[2] / System.Linq.Enumerable.Sum(weights[2]);
        }

        public XYZ(double x, double y, double z, double xnorm, double ynorm, double znorm)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.Xnorm = xnorm;
            this.Ynorm = ynorm;
            this.Znorm = znorm;
        }
        public override string ToString()
        {
            return $"{X}, {Y}, {Z}";
        }
    }
}
