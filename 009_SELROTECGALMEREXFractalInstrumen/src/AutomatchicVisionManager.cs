/*
 * Finds connected AutomatchicVision instruments for the instrument framework, which MEF discovers
 * through the Export attribute as an IInstrumentManager. DetectDevices forwards to the static
 * Detect. Detect opens a driver object in discovery mode with no connection type, collects the
 * connections it reports, disconnects, and disposes it. It then wraps each connection in an
 * AutomatchicVisionInstrument.
 */
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Extensions;
using AVisionBase = ColorResearch.Drivers.AutomatchicVision.AutomatchicVision;
using AVConnType = ColorResearch.Drivers.AutomatchicVision.ConnectionType;
using ColorResearch.Drivers.AutomatchicVision;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [System.ComponentModel.Composition.Export(typeof(IInstrumentManager))]
    public class AutomatchicVisionManager : IInstrumentManager
    {
        public string InstrumentName
        {
            get { return "AutomatchicVision"; }
        }

        public static IEnumerable<AutomatchicVisionInstrument> Detect(bool rescan)
        {
            List<AutomatchicVisionConnection> instruments = new List<AutomatchicVisionConnection>();
            // The using block disposes the driver object even if GetInstruments throws. The list
            // is filled before disposal, so the later lazy Select never touches the disposed
            // object.
            using (AVisionBase automatchicVision = new AVisionBase(AVConnType.None, discover : true))
            {
                instruments.AddRange(automatchicVision.GetInstruments(rescan));
                automatchicVision.DisConnect();
            }
            // Select is deferred, so a new instrument wrapper is built each time the result is
            // enumerated.
            return instruments.Select(instrument => new AutomatchicVisionInstrument(instrument));
        }

        public IEnumerable<ICanMeasure<IMeasurement>> DetectDevices(bool rescan)
        {
            return Detect(rescan);
        }
    }
}
