/*
 * Holds one integer that ColorCheckerMeasurement round-trips through XmlSerializer.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class VisualCoarsenessData
    {
        public int VisualCoarseness { get; set; }
    }
}
