/*
 * Wraps a geometry-keyed set of values and accepts it only if its geometries match those defined
 * by MA60Geo45Factory. Decode either constructs an instance from the stream or returns one already
 * stored in the context.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    #region Using Directives

    using System;
    #endregion

    [Serializable]
    public class MA60Geo45<T> : GeometriesTyped<T>
    {
        #region Constructors
        public MA60Geo45(GeometriesBase<T> geometries)
            : base(geometries)
        {
            // This rejects any geometry set other than the one in MA60Geo45Factory.Geometries.
            if (!Is(MA60Geo45Factory.Geometries))
            {
                throw new ArgumentException("Supplied geometries don't match Xrite MA60Geo45 geometries.", "geometries");
            }
        }

        protected MA60Geo45(DecodeContext context)
            : base(context)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// A negative marker builds a new instance from the context, and any other value is an
        /// index into objects the context holds. A null context turns the failing read into
        /// ArgumentNullException.
        /// </summary>
        public static new MA60Geo45<T> Decode(DecodeContext context)
        {
            try
            {
                int i = context.ReadInt32();
                return (i < 0 ? new MA60Geo45<T>(context) : (MA60Geo45<T>)context[i]);
            }
            catch (Exception ex) when (context is null)
            {
                throw new ArgumentNullException(nameof(context), ex);
            }
        }

        public override string ToString()
        {
            return "Xrite MA60Geo45";
        }
        #endregion
    }
}
