using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
   /// <summary>
   /// The trace switch of the AM3 instrument files; off unless enabled in the diagnostics
   /// configuration.
   /// </summary>
   internal static class Tracing
   {
      public static readonly TraceSwitch Switch = new TraceSwitch("AM3 instrument", "AM3 instrument representation");
   }
}
