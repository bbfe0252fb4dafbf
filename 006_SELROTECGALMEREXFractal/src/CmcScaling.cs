using System;
namespace SELROTEC.GALMEREX.Fractal
{
  /// <summary>
  /// Encapsulates the CMC scaling calculation from http://www.brucelindbloom.com/index.html?Eqn_DeltaE_CMC.html
  /// </summary>
  public class CmcScaling
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CmcScaling"/> class.
    /// </summary>
    public CmcScaling(double L, double a, double b, double Cab)
    {
      // Below L = 16 a fixed 0.511 replaces the formula.
      Sl = L < 16 ? 0.511 : (0.040975 * L) / (1.0 + 0.01765 * L);
      Sc = 0.638 + (0.0638 * Cab) / (1.0 + 0.0131 * Cab);
      Hm = Math.Atan2(b, a);

      // Atan2 returns -π to π; shifting into 0 to 2π lets the 164° to 345° range test work.
      if (Hm < 0)
        Hm += 2 * Math.PI;
      double temp = Cab * Cab;
      // Example: Cab = 10 gives temp = 100 and F = 100 / sqrt(11900) ≈ 0.917.
      F = temp / Math.Sqrt(temp * temp + 1900.0);
      if ((164.0 * (Math.PI / 180.0)) < Hm
          && Hm < (345.0 * (Math.PI / 180.0)))
      {
        T = 0.56 + Math.Abs(0.2 * Math.Cos(Hm + (168.0 * (Math.PI / 180.0))));
      }
      else
      {
        T = 0.36 + Math.Abs(0.4 * Math.Cos(Hm + (35.0 * (Math.PI / 180.0))));
      }
      // Hm is in radians for the T calculation above and converted to degrees only afterwards.
      Hm *= (180.0 / Math.PI);
      Sh = Sc * (T * F + 1 - F);
    }

    /// <summary>
    /// Gets the Sl.
    /// </summary>
    public double Sl { get; private set; }

    /// <summary>
    /// Gets the Sc.
    /// </summary>
    public double Sc { get; private set; }

    /// <summary>
    /// Gets the Sh.
    /// </summary>
    public double Sh { get; private set; }

    /// <summary>
    /// Gets the Hm.
    /// </summary>
    public double Hm { get; private set; }

    /// <summary>
    /// Gets the F.
    /// </summary>
    public double F { get; private set; }

    /// <summary>
    /// Gets the T.
    /// </summary>
    public double T { get; private set; }
  }
}
