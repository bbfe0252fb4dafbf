/*
 * Maps a driver to its registered instrument type by comparing its Model string with the ToString
 * of each instrument returned by Streamable.RegisterAllInstruments.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    public static class DriverExtensions
    {
        public static SpectrophotometerType ToSpectrophotometerType(this ICanConnect canConnect)
        {
            // The first match is used; if none matches, the result is null and an
            // ArgumentException is thrown.
            SpectrophotometerType type = Streamable.RegisterAllInstruments().FirstOrDefault(s => s.ToString() == canConnect.Model);

            if (type == null)
            {
                throw new ArgumentException(string.Format("There is no corresponding SpectrophotometerType for this driver{0}", canConnect.Model));
            }
            return type;
        }
    }
}
