/*
 * Immutable holder for one integer range and five double coefficients. The constructor sets each
 * value once, and get-only properties expose them. Nothing in this file computes with them.
 */
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Interfaces;
using System;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    public class PolynoomCoefficients
    {
        public int Range { get; }
        public double Phi0 { get; }
        public double APhi0 { get; }
        public double K1 { get; }
        public double K2 { get; }
        public double K3 { get; }

        public PolynoomCoefficients(int range, double phi0, double aPhi0, double k1, double k2, double k3)
        {
            Range = range;
            Phi0 = phi0;
            APhi0 = aPhi0;
            K1 = k1;
            K2 = k2;
            K3 = k3;
        }
    }
}
