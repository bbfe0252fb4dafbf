/*
 * Wraps a geometry-keyed set of values and accepts it only if its geometries match the LabScan XE
 * layout from LabScanXeFactory. A decoder rebuilds an instance or reuses one the decode context
 * already holds.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    #region Using Directives

    using System;
    #endregion

    [Serializable]
    public class LabScanXe<T> : GeometriesTyped<T>
    {
        #region Constructors

        public LabScanXe(GeometriesBase<T> geometries)
            : base(geometries)
        {
            // LabScanXeFactory.Geometries holds exactly one geometry, so any other geometry set is
            // rejected here.
            if (!Is(LabScanXeFactory.Geometries))
            {
                throw new ArgumentException("Supplied geometries don't match HunterLab LabScan XE geometries.", "geometries");
            }
        }

        protected LabScanXe(DecodeContext context)
            : base(context)
        {
        }
        #endregion

        #region Methods

        public static new LabScanXe<T> Decode(DecodeContext context)
        {
            try
            {
                var i = context.ReadInt32();
                // A negative marker means the instance's data follows in the stream. Any other
                // value is an index into objects the context already holds, and that object is
                // cast back to this type. If context is null, the failing read is rethrown as
                // ArgumentNullException with the original error as its inner exception.
                return (i < 0 ? new LabScanXe<T>(context) : (LabScanXe<T>)context[i]);
            }
            catch (Exception ex) when (context is null)
            {
                throw new ArgumentNullException(nameof(context), ex);
            }
        }

        public override string ToString()
        {
            return "HunterLab LabScan XE";
        }
        #endregion
    }
}
