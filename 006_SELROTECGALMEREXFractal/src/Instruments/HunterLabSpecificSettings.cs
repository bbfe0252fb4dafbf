/*
 * Bundles a measurement's aperture and UV setting into one serializable object, which
 * LabScanXeMeasurement writes to and reads from XML.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    #region Using Directives

    using System;
    #endregion

    [Serializable]
    public class HunterLabSpecificSettings
    {
        #region Properties

        public Diffuse8.Aperture Aperture { get; set; }

        public HunterLabUVSetting HunterLabUVSetting { get; set; }
        #endregion
    }
}
