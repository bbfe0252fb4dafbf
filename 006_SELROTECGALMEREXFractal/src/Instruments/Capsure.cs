/*
 * Holds values for the Capsure instrument. The constructor throws ArgumentException unless the
 * supplied geometries match CapsureFactory's single geometry.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments {
   public class Capsure<T>: GeometriesTyped<T> {

      public Capsure(GeometriesBase<T> geometries) :
         base(geometries) {
         if (!this.Is(CapsureFactory.Geometries)) {
            throw new System.ArgumentException("Supplied geometries don't match Capsure geometries.");
         }
      }

      public override string ToString() => CapsureFactory.LongName;

   }
}
