/*
 * Extension methods that repackage a Diffuse8Ex measurement's reflectance as a measurement of one
 * of five target instrument types, each with the single geometry taken from that type's factory.
 * Each conversion builds one R from the source Reflection's Range and a copy of its values. It
 * places that R under the target Geo in a Geometries collection, wraps the collection in the
 * target container type and constructs a measurement marked as calibrated. Each conversion has an
 * obsolete twin taking IDiffuse8ExMeasurement, which wraps the source in a Diffuse8ExMeasurement
 * and then calls the direct overload with the same arguments.
 */
using System;
using System.Linq;

using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    ////the following classes are convenience constructs for converting the measurement types

    public static class Diffuse8ExExtensions
    {
        /// <summary>
        /// Convert the measurement to a Selvera CM3600d Ex measurement, using the given name and instrument id.
        /// </summary>
        public static CM3600DExMeasurement ToCM3600DExMeasurement(this Diffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined) 
        {
            // ToArray copies the source values, so the new R gets its own array. Example: a call
            // passing only the measurement gives name and instrument id "Unknown", gloss
            // correction 0.032 and an Undefined aperture, and the calibrated flag is true whatever
            // the source was.
            return new CM3600DExMeasurement(name, instrumentID, true, new CM3600DEx<R>(
                new Geometries<R> { { CM3600DExFactory.Geo, new R(glossCorrection, measurement.Reflection.Range, measurement.Reflection.ToArray()) } }
                ), aperture);
        }

        /// <summary>
        /// An argument typed as Diffuse8ExMeasurement binds to the overload above because its
        /// parameter type matches exactly; this overload serves other IDiffuse8ExMeasurement
        /// values.
        /// </summary>
        [Obsolete("IDiffuse8ExMeasurement will be removed soon.")]
        public static CM3600DExMeasurement ToCM3600DExMeasurement(this IDiffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {
            // The same glossCorrection goes both to the wrapper and to the R built by the overload
            // it calls.
            return new Diffuse8ExMeasurement(measurement, glossCorrection).ToCM3600DExMeasurement(name, instrumentID, glossCorrection, aperture);
        }


        /// <summary>
        /// Convert the measurement to a Selvera DF100 Ex measurement, using the given name and instrument id.
        /// </summary>
        public static DF100ExMeasurement ToDF100ExMeasurement(this Diffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {
              // Same steps as the conversion above, except that the key comes from
              // DF100ExFactory.Geo and the container is DF100Ex<R>; the source's geometry is not
              // compared with the target's.
              return new DF100ExMeasurement(name, instrumentID, true, new DF100Ex<R>(
                    new Geometries<R> { { DF100ExFactory.Geo, new R(glossCorrection, measurement.Reflection.Range, measurement.Reflection.ToArray()) } }
                ), aperture);
        }

        [Obsolete("IDiffuse8ExMeasurement will be removed soon.")]
        public static DF100ExMeasurement ToDF100ExMeasurement(this IDiffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {
            // Forwards all four arguments, so the defaults behave exactly as in the direct
            // overload.
            return new Diffuse8ExMeasurement(measurement, glossCorrection).ToDF100ExMeasurement(name, instrumentID, glossCorrection, aperture);
        }

        /// <summary>
        /// Convert the measurement to a Selvera 200 Ex measurement, using the given name and instrument id.
        /// </summary>
        public static Selvera200ExMeasurement ToSelvera200ExMeasurement(this Diffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {
            // Keyed on Selvera200ExFactory.Geo and wrapped in Selvera200Ex<R>; otherwise built the
            // same way as the other conversions.
            return new Selvera200ExMeasurement(name, instrumentID, true, new Selvera200Ex<R>(
                 new Geometries<R> { { Selvera200ExFactory.Geo, new R(glossCorrection, measurement.Reflection.Range, measurement.Reflection.ToArray()) } }
             ), aperture);
        }

        [Obsolete("IDiffuse8ExMeasurement will be removed soon.")]
        public static Selvera200ExMeasurement ToSelvera200ExMeasurement(this IDiffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {
            // Wraps the source first, then converts through the direct overload.
            return new Diffuse8ExMeasurement(measurement, glossCorrection).ToSelvera200ExMeasurement(name, instrumentID, glossCorrection, aperture);
        }


        /// <summary>
        /// Convert the measurement to a SF600 Ex measurement, using the given name and instrument id.
        /// </summary>
        public static SF600ExMeasurement ToSF600ExMeasurement(this Diffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {
            // Keyed on SF600ExFactory.Geo and wrapped in SF600Ex<R>; the Range and values come
            // unchanged from the source Reflection.
            return new SF600ExMeasurement(name, instrumentID, true, new SF600Ex<R>(
                    new Geometries<R> { { SF600ExFactory.Geo, new R(glossCorrection, measurement.Reflection.Range, measurement.Reflection.ToArray()) } }
                ), aperture);
        }

        [Obsolete("IDiffuse8ExMeasurement will be removed soon.")]
        public static SF600ExMeasurement ToSF600ExMeasurement(this IDiffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {
            // Wraps the source first, then converts through the direct overload.
            return new Diffuse8ExMeasurement(measurement, glossCorrection).ToSF600ExMeasurement(name, instrumentID, glossCorrection, aperture);
        }

        /// <summary>
        /// Convert the measurement to a Selvera 800 Ex measurement, using the given name and instrument id.
        /// </summary>
        public static Selvera800ExMeasurement ToSelvera800ExMeasurement(this Diffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {
            // Keyed on Selvera800ExFactory.Geo and wrapped in Selvera800Ex<R>; the calibrated flag
            // is again fixed to true.
            return new Selvera800ExMeasurement(name, instrumentID, true, new Selvera800Ex<R>(
                   new Geometries<R> { { Selvera800ExFactory.Geo, new R(glossCorrection, measurement.Reflection.Range, measurement.Reflection.ToArray()) } }
               ), aperture);
        }

        [Obsolete("IDiffuse8ExMeasurement will be removed soon.")]
        public static Selvera800ExMeasurement ToSelvera800ExMeasurement(this IDiffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {
            // Wraps the source first, then converts through the direct overload.
            return new Diffuse8ExMeasurement(measurement, glossCorrection).ToSelvera800ExMeasurement(name, instrumentID, glossCorrection, aperture);
        }


        /// <summary>
        /// Convert the measurement to a Selvera 550 Ex measurement, using the given name and instrument id.
        /// </summary>
        public static Selvera550ExMeasurement ToSelvera550ExMeasurement(this Diffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {
            // Keyed on Selvera550ExFactory.Geo and wrapped in Selvera550Ex<R>, with the chosen
            // aperture passed straight to the measurement.
            return new Selvera550ExMeasurement(name, instrumentID, true, new Selvera550Ex<R>(
                   new Geometries<R> { { Selvera550ExFactory.Geo, new R(glossCorrection, measurement.Reflection.Range, measurement.Reflection.ToArray()) } }
               ), aperture);
        }

        [Obsolete("IDiffuse8ExMeasurement will be removed soon.")]
        public static Selvera550ExMeasurement ToSelvera550ExMeasurement(this IDiffuse8ExMeasurement measurement, String name = "Unknown", String instrumentID = "Unknown", Double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {
            // Wraps the source first, then converts through the direct overload.
            return new Diffuse8ExMeasurement(measurement, glossCorrection).ToSelvera550ExMeasurement(name, instrumentID, glossCorrection, aperture);
        }

        /// <summary>
        /// Not readonly, so any assignment replaces it for every later reader; the conversions in
        /// this class key on each factory's own Geo instead.
        /// </summary>
        public static Geometry DefaultGeometry = new Geometry(0, 8, 0, 20, false, false);
    }
}
