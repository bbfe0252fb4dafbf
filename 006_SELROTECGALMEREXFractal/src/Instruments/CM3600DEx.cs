using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments {

   /// <summary>
   /// Minolta CM3600D Ex in "specular component excluded", is generic the data type, often <see cref="R"/>
   /// </summary>
   [Serializable]
   public class CM3600DEx<T> : GeometriesTyped<T> {

      /// <summary>
      /// Creation from a collection of geometries.
      /// </summary>
      /// <param name="geometries"></param>
      public CM3600DEx(GeometriesBase<T> geometries)
         : base(geometries) {
         // The base constructor takes any geometry set, so this check keeps the instance tied to
         // the specular excluded layout.
         if (!Is(CM3600DExFactory.Geometries)) {
            throw new System.ArgumentException("Supplied geometries don't match Minolta CM3600D Ex geometries.", nameof(geometries));
         }
      }

      #region Binary Serialization

      /// <summary>
      /// IStreamable protected decoding constructor.
      /// </summary>
      /// <param name="context"></param>
      protected CM3600DEx(DecodeContext context)
         : base(context) {
      }

      /// <summary>
      /// Decoding
      /// </summary>
      /// <param name="context">The serialization stream</param>
      /// <returns></returns>
      public static CM3600DEx<T> Decode(DecodeContext context) {
         // A negative id means the object follows inline; otherwise it was already decoded and is
         // fetched from the context by id.
         try {
            int id = context.ReadInt32();
            return id < 0 ? new CM3600DEx<T>(context) : (CM3600DEx<T>)context[id];
         }
         catch (Exception x) {
            if (context == null) {
               throw new ArgumentNullException(nameof(context), x);
            }
            throw;
         }
      }

      #endregion Binary Serialization

      /// <summary>
      /// Returns a string that represents the current instrument.
      /// </summary>
      /// <returns>A string that represents the current instrument.</returns>
      public override string ToString() => CM3600DExFactory.LongName;

   } //CM3600DEx

} //SELROTEC.GALMEREX.Fractal.Instruments
