/*
 * Holds the ten AM6i properties as a plain XML-serializable object. AM6iMeasurement fills it in
 * GetInstrumentSpecificData and reads it back in SetInstrumentSpecificData, so property names here
 * form the stored XML element names.
 */
using System;
using System.Xml.Serialization;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class AM6iSpecificData
    {
        public float? DiffuseCoarseness { get; set; }
        public float? Coarseness { get; set; }
        public float? Glints25 { get; set; }
        public float? Glints45 { get; set; }
        public float? Glints75 { get; set; }
        public string ImagesPath { get; set; }
        public string ImageDiffuse8 { get; set; }
        public string Image15 { get; set; }
        public string Image45 { get; set; }
        public string Image75 { get; set; }
    }
}
