/*
 * Extension methods that repackage a Diffuse8InMeasurement for specific instruments. Each
 * conversion builds a Geometries<R> with one entry, keyed by the target factory's Geo. That
 * entry's value is a new R made from the glossCorrection argument plus the Range and ToArray
 * values of measurement.Reflection. The first four conversions return that container directly; the
 * other six wrap it in a measurement record with name, instrumentID, a fixed true flag and an
 * aperture. Every conversion has an IDiffuse8InMeasurement overload that first builds a
 * Diffuse8InMeasurement and then calls the concrete overload, so each build lives in one place.
 */
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using System;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public static class Diffuse8InExtensions
    {
        public static Geometry DefaultGeometry = new Geometry(0, 8, 0, 20, true, false);


        /// <summary>
        /// Builds an AM3Diffuse8In around a one-entry Geometries keyed by AM3Diffuse8InFactory.Geo.
        /// The result holds a separately constructed R rather than measurement.Reflection itself.
        /// </summary>
        public static SELROTEC.GALMEREX.Fractal.Instruments.AM3Diffuse8In<SELROTEC.GALMEREX.Fractal.R> ToAM3Diffuse8In(
            this Diffuse8InMeasurement measurement, double glossCorrection = 0.032)
        {
            return new AM3Diffuse8In<SELROTEC.GALMEREX.Fractal.R>(
                new Geometries<SELROTEC.GALMEREX.Fractal.R>
                {

                    {
                        AM3Diffuse8InFactory.Geo,
                        new SELROTEC.GALMEREX.Fractal.R(
                            glossCorrection,
                            measurement.Reflection.Range,
                            measurement.Reflection.ToArray())
                    }
                }

            );
        }

        /// <summary>
        /// Converts the interface through the Diffuse8InMeasurement constructor with the same
        /// glossCorrection, then reuses the overload above, so the correction value reaches both
        /// the wrapper and the final R.
        /// </summary>
        [Obsolete("IDiffuse8InMeasurement will be removed soon.")]
        public static SELROTEC.GALMEREX.Fractal.Instruments.AM3Diffuse8In<SELROTEC.GALMEREX.Fractal.R> ToAM3Diffuse8In(
            this IDiffuse8InMeasurement measurement, double glossCorrection= 0.032)
        {
            return ToAM3Diffuse8In(new Diffuse8InMeasurement(measurement,glossCorrection), glossCorrection);
        }


        /// <summary>
        /// Same construction as ToAM3Diffuse8In; only the key, AM6iDiffuse8InFactory.Geo, and the
        /// returned container type differ.
        /// </summary>
        public static SELROTEC.GALMEREX.Fractal.Instruments.AM6iDiffuse8In<SELROTEC.GALMEREX.Fractal.R> ToAM6iDiffuse8In(
           this Diffuse8InMeasurement measurement, double glossCorrection= 0.032)
        {
            return new AM6iDiffuse8In<SELROTEC.GALMEREX.Fractal.R>(
                    new Geometries<SELROTEC.GALMEREX.Fractal.R>
                    {
                        {
                            AM6iDiffuse8InFactory.Geo,
                            new SELROTEC.GALMEREX.Fractal.R(
                                glossCorrection,
                                measurement.Reflection.Range,
                                measurement.Reflection.ToArray())
                        }
                    }



                );
        }

        /// <summary>
        /// Wraps the interface once and forwards to the AM6i overload with the same
        /// glossCorrection.
        /// </summary>
        [Obsolete("IDiffuse8InMeasurement will be removed soon.")]
        public static SELROTEC.GALMEREX.Fractal.Instruments.AM6iDiffuse8In<SELROTEC.GALMEREX.Fractal.R> ToAM6iDiffuse8In(
           this IDiffuse8InMeasurement measurement, double glossCorrection= 0.032)
        {
            return ToAM6iDiffuse8In(new Diffuse8InMeasurement(measurement, glossCorrection), glossCorrection);
        }



        /// <summary>
        /// Keyed by AutomatchicVisionDiffuse8InFactory.Geo; the R inside is built exactly as in the
        /// AM3 and AM6i conversions.
        /// </summary>
        public static SELROTEC.GALMEREX.Fractal.Instruments.AutomatchicVisionDiffuse8In<SELROTEC.GALMEREX.Fractal.R> ToAutomatchicVisionDiffuse8In(
            this Diffuse8InMeasurement measurement, double glossCorrection = 0.032)
        {
            return new AutomatchicVisionDiffuse8In<SELROTEC.GALMEREX.Fractal.R>(
                    new Geometries<SELROTEC.GALMEREX.Fractal.R>
                    {
                        {
                            AutomatchicVisionDiffuse8InFactory.Geo,
                            new SELROTEC.GALMEREX.Fractal.R(
                                glossCorrection,
                                measurement.Reflection.Range,
                                measurement.Reflection.ToArray())
                        }
                    }

                );
        }

        /// <summary>
        /// Whatever the Diffuse8InMeasurement constructor does with the interface happens before
        /// the AutomatchicVision container is created.
        /// </summary>
        [Obsolete("IDiffuse8InMeasurement will be removed soon.")]
        public static SELROTEC.GALMEREX.Fractal.Instruments.AutomatchicVisionDiffuse8In<SELROTEC.GALMEREX.Fractal.R> ToAutomatchicVisionDiffuse8In(
            this IDiffuse8InMeasurement measurement, double glossCorrection= 0.032)
        {
            return ToAutomatchicVisionDiffuse8In(new Diffuse8InMeasurement(measurement,glossCorrection), glossCorrection);
        }
        /// <summary>
        /// Last of the bare-container conversions: a ColorCheckerDiffuse8In holding one geometry
        /// keyed by ColorCheckerDiffuse8InFactory.Geo.
        /// </summary>
        public static SELROTEC.GALMEREX.Fractal.Instruments.ColorCheckerDiffuse8In<SELROTEC.GALMEREX.Fractal.R> ToColorCheckerDiffuse8In(
            this Diffuse8InMeasurement measurement, double glossCorrection = 0.032)
        {
            return new ColorCheckerDiffuse8In<SELROTEC.GALMEREX.Fractal.R>(
                    new Geometries<SELROTEC.GALMEREX.Fractal.R>
                    {
                        {
                            ColorCheckerDiffuse8InFactory.Geo,
                            new SELROTEC.GALMEREX.Fractal.R(
                                glossCorrection,
                                measurement.Reflection.Range,
                                measurement.Reflection.ToArray())
                        }
                    }

                );
        }

        /// <summary>
        /// Forwards to the ColorChecker overload after wrapping; glossCorrection is passed to both
        /// calls.
        /// </summary>
        [Obsolete("IDiffuse8InMeasurement will be removed soon.")]
        public static SELROTEC.GALMEREX.Fractal.Instruments.ColorCheckerDiffuse8In<SELROTEC.GALMEREX.Fractal.R> ToColorCheckerDiffuse8In(
           this IDiffuse8InMeasurement measurement,  double glossCorrection = 0.032)
        {
            return ToColorCheckerDiffuse8In(new Diffuse8InMeasurement(measurement, glossCorrection), glossCorrection);
        }



        /// <summary>
        /// Unlike the conversions above, returns a full measurement record. The single-geometry
        /// CM3600DIn is combined with name and instrumentID, both defaulting to "Unknown", and with
        /// aperture, defaulting to Aperture.Undefined.
        /// </summary>
        public static CM3600DInMeasurement ToCM3600DInMeasurement(
            this Diffuse8InMeasurement measurement, 
            string name="Unknown",
            string instrumentID="Unknown",
            double glossCorrection = 0.032, 
            Aperture aperture = Aperture.Undefined)
        {

            // Argument order matters: name, instrumentID, the fixed true flag, the instrument
            // container, then aperture. Swapping the two strings would still compile, since both
            // are string.
            return new CM3600DInMeasurement(name,
                instrumentID,
                true,//default
                new CM3600DIn<SELROTEC.GALMEREX.Fractal.R>(
                new Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    {
                        CM3600DInFactory.Geo,
                        new SELROTEC.GALMEREX.Fractal.R(
                            glossCorrection,
                            measurement.Reflection.Range,
                            measurement.Reflection.ToArray())
                    }
                }),
                aperture
                );
        }

        /// <summary>
        /// Every optional value is passed through explicitly, so callers of this overload get this
        /// overload's defaults rather than those of the target.
        /// </summary>
        [Obsolete("IDiffuse8InMeasurement will be removed soon.")]
        public static CM3600DInMeasurement ToCM3600DInMeasurement(
           this IDiffuse8InMeasurement measurement,
           string name = "Unknown",
            string instrumentID = "Unknown",
            double glossCorrection= 0.032,
            Aperture aperture = Aperture.Undefined)
        {
            return ToCM3600DInMeasurement(new Diffuse8InMeasurement(measurement, glossCorrection),
                name,
                instrumentID,
                glossCorrection,
                aperture);
        }



        /// <summary>
        /// Same record-building pattern as ToCM3600DInMeasurement, keyed by DF100InFactory.Geo and
        /// wrapped in DF100InMeasurement, again with true as the third argument.
        /// </summary>
        public static DF100InMeasurement ToDF100InMeasurement(this Diffuse8InMeasurement measurement, string name="Unknown", 
            string instrumentID="Unknown", 
            double glossCorrection = 0.032, Aperture aperture = Aperture.Undefined)
        {

            return new DF100InMeasurement(name,
                instrumentID,
                true,
                 new DF100In<SELROTEC.GALMEREX.Fractal.R>(
                 new Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    {
                        DF100InFactory.Geo,
                        new SELROTEC.GALMEREX.Fractal.R(
                            glossCorrection,
                            measurement.Reflection.Range,
                            measurement.Reflection.ToArray())
                    }
                }),
                aperture
                );
        }

        /// <summary>
        /// Wraps, then forwards name, instrumentID, glossCorrection and aperture in that order,
        /// matching the parameter order of the Diffuse8InMeasurement overload.
        /// </summary>
        [Obsolete("IDiffuse8InMeasurement will be removed soon.")]
        public static DF100InMeasurement ToDF100InMeasurement(this IDiffuse8InMeasurement measurement,
            string name="Unknown",
            string instrumentID="Unknown", 
             double glossCorrection= 0.032, Aperture aperture = Aperture.Undefined)
        {
            return ToDF100InMeasurement(new Diffuse8InMeasurement(measurement,glossCorrection),
                name,
                instrumentID,
                glossCorrection,
                aperture);
        }


        /// <summary>
        /// The same measurement-set conversion, keyed by Selvera200InFactory.Geo.
        /// </summary>
        public static Selvera200InMeasurement ToSelvera200InMeasurement(this Diffuse8InMeasurement measurement, string name="Unknown",
            string instrumentID="Unknown", 
             double glossCorrection= 0.032, Aperture aperture = Aperture.Undefined)
        {
            // The Selvera200In container is fully built before the record constructor runs;
            // aperture is the last argument, after the container.
            return new Selvera200InMeasurement(name,
                instrumentID,
                true,
                 new Selvera200In<SELROTEC.GALMEREX.Fractal.R>(
                 new Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    {
                        Selvera200InFactory.Geo,
                        new SELROTEC.GALMEREX.Fractal.R(
                            glossCorrection,
                            measurement.Reflection.Range,
                            measurement.Reflection.ToArray())
                    }
                }),
                aperture
                );
        }

        /// <summary>
        /// Forwarding overload for Selvera200, identical in shape to the DF100 one.
        /// </summary>
        [Obsolete("IDiffuse8InMeasurement will be removed soon.")]
        public static Selvera200InMeasurement ToSelvera200InMeasurement(this IDiffuse8InMeasurement measurement,
            string name="Unknown",
            string instrumentID="Unknown", 
            double glossCorrection= 0.032, Aperture aperture = Aperture.Undefined)
        {
            return ToSelvera200InMeasurement(new Diffuse8InMeasurement(measurement,glossCorrection),
                name,
                instrumentID,
                glossCorrection,
                aperture);
        }


        /// <summary>
        /// SF600 record conversion: one geometry keyed by SF600InFactory.Geo inside an SF600In,
        /// wrapped with name, instrumentID, true and aperture.
        /// </summary>
        public static SF600InMeasurement ToSF600InMeasurement(this Diffuse8InMeasurement measurement,
            string name="Unknown",
            string instrumentID="Unknown", 
            double glossCorrection= 0.032, 
            Aperture aperture = Aperture.Undefined)
        {
            return new SF600InMeasurement(name,
                instrumentID,
                true,
                 new SF600In<SELROTEC.GALMEREX.Fractal.R>(
                 new Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    {
                        SF600InFactory.Geo,
                        new SELROTEC.GALMEREX.Fractal.R(
                            glossCorrection,
                            measurement.Reflection.Range,
                            measurement.Reflection.ToArray())
                    }
                }),
                aperture
                );
        }

        [Obsolete("IDiffuse8InMeasurement will be removed soon.")]
        public static SF600InMeasurement ToSF600InMeasurement(this IDiffuse8InMeasurement measurement,
            string name = "Unknown",
            string instrumentID = "Unknown",
            double glossCorrection= 0.032, Aperture aperture = Aperture.Undefined)
        {
            // The arguments sit on one line here but keep the same order as the other forwarding
            // overloads.
            return ToSF600InMeasurement(new Diffuse8InMeasurement(measurement,glossCorrection), name,instrumentID,glossCorrection,aperture);
        }



        /// <summary>
        /// The same measurement-set conversion, keyed by Selvera800InFactory.Geo.
        /// </summary>
        public static Selvera800InMeasurement ToSelvera800InMeasurement(this Diffuse8InMeasurement measurement,
            string name="Unknown",
            string instrumentID="Unknown", 
            double glossCorrection= 0.032, Aperture aperture = Aperture.Undefined)
        {
            // The R is built from measurement.Reflection at call time, so the record captures the
            // range and values as they are when this method runs.
            return new Selvera800InMeasurement(name,
                instrumentID,
                true,
                 new Selvera800In<SELROTEC.GALMEREX.Fractal.R>(
                 new Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    {
                        Selvera800InFactory.Geo,
                        new SELROTEC.GALMEREX.Fractal.R(
                            glossCorrection,
                            measurement.Reflection.Range,
                            measurement.Reflection.ToArray())
                    }
                }),
                aperture
                );
        }

        /// <summary>
        /// Forwards to the Selvera800 overload after wrapping with the same glossCorrection.
        /// </summary>
        [Obsolete("IDiffuse8InMeasurement will be removed soon.")]
        public static Selvera800InMeasurement ToSelvera800InMeasurement(this IDiffuse8InMeasurement measurement,
            string name="Unknown",
            string instrumentID="Unknown",
            double glossCorrection= 0.032, Aperture aperture = Aperture.Undefined)
        {
            return ToSelvera800InMeasurement(new Diffuse8InMeasurement(measurement,glossCorrection),name,instrumentID, glossCorrection, aperture);
        }




        /// <summary>
        /// The same measurement-set conversion, keyed by Selvera550InFactory.Geo.
        /// </summary>
        public static Selvera550InMeasurement ToSelvera550InMeasurement(this Diffuse8InMeasurement measurement, 
            string name="Unknown",
            string instrumentID="Unknown", 
            double glossCorrection= 0.032, Aperture aperture = Aperture.Undefined)
        {
            // Last record conversion; its shape matches the Selvera800 and Selvera200 ones, keyed
            // by Selvera550InFactory.Geo.
            return new Selvera550InMeasurement(name,
                instrumentID,
                true,
                 new Selvera550In<SELROTEC.GALMEREX.Fractal.R>(
                 new Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    {
                        Selvera550InFactory.Geo,
                        new SELROTEC.GALMEREX.Fractal.R(
                            glossCorrection,
                            measurement.Reflection.Range,
                            measurement.Reflection.ToArray())
                    }
                }),
                aperture
                );
        }

        /// <summary>
        /// Wraps, then forwards all four optional values unchanged to the Selvera550 overload.
        /// </summary>
        [Obsolete("IDiffuse8InMeasurement will be removed soon.")]
        public static Selvera550InMeasurement ToSelvera550InMeasurement(this IDiffuse8InMeasurement measurement, 
            string name="Unknown",
            string instrumentID= "Unknown", 
            double glossCorrection= 0.032, Aperture aperture = Aperture.Undefined)
        {
            return ToSelvera550InMeasurement( new Diffuse8InMeasurement(measurement,glossCorrection),
                name,
                instrumentID, 
                glossCorrection, 
                aperture);
        }



    }
}
