/*
 * Abstract base for a spectrophotometer, built on geometries typed by Range, exposing identity,
 * driver versions, connection control and a Feedback event. Subclasses implement Dispose(bool),
 * which both the public Dispose and the finalizer call.
 */
using SELROTEC.GALMEREX.Fractal.Instruments;
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
    public abstract class Spectrophotometer : GeometriesTyped<Range>, ICanConnect, IDisposable
    {
        /// <summary>
        /// Each instance gets its own object unless the constructor receives a non-null one to
        /// share.
        /// </summary>
        protected object pad = new object();

        public static bool ManualConnection = false;
        public abstract string Make { get; }
        public abstract string Model { get; }
        public abstract string InstrumentId { get; }
        public abstract IEnumerable<KeyValuePair<string, Version>> DriverVersions { get; }

        public abstract bool Connected { get; }
        public abstract bool Connect();
        public abstract void Disconnect();

        protected Spectrophotometer(GeometriesBase<Range> geometries, object pad = null) : base(geometries)
        {
            if (pad != null)
                this.pad = pad;
        }

        ~Spectrophotometer()
        {
            // False tells subclasses this is finalization, not an explicit Dispose.
            Dispose(false);
        }

        protected Spectrophotometer(DecodeContext context) : base(context) { }

        protected virtual void OnFeedback(FeedbackArgs args)
        {
            Feedback?.Invoke(this, args);
        }

        public event EventHandler<FeedbackArgs> Feedback;

        protected abstract void Dispose(bool disposing);

        public void Dispose()
        {
            Dispose(true);
            // Skips the finalizer once cleanup has already run.
            GC.SuppressFinalize(this);
        }
    }
}
