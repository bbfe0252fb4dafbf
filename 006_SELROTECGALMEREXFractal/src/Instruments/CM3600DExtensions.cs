namespace SELROTEC.GALMEREX.Fractal.Instruments {
   /// <summary>
   /// Gloss correction combining a specular included reading with gloss information.
   /// </summary>
   public static class CM3600DExtensions {
      /// <summary>
      /// Returns a non-glossy measurement by excluding <paramref name="excludedMeasurement"/> from the <paramref name="includedMeasurement"/> in specified mode.
      /// </summary>
      /// <param name="includedMeasurement">A CM3600D Ex measurement reduced to specularly included geometry.</param>
      /// <param name="excludedMeasurement">A subsequent CM3600D Ex measurement reduced to specularly excluded geometry.</param>
      /// <param name="glossCalculationMethod">Mode of gloss correction</param>
      /// <returns>Non-glossy measurement based on the gloss corrected spectral reflectance values of the two.</returns>
      public static NonGlossyMeasurement GlossCorrectedMeasurement(this CM3600DInMeasurement includedMeasurement, CM3600DExMeasurement excludedMeasurement, GlossCalculationMethod glossCalculationMethod) => new NonGlossyMeasurement(includedMeasurement, excludedMeasurement, glossCalculationMethod);

      /// <summary>
      /// Returns a non-glossy measurement by correcting the <paramref name="includedMeasurement"/> with the given gloss value.
      /// </summary>
      /// <param name="includedMeasurement">A CM3600D In measurement.</param>
      /// <param name="gloss60">Gloss value used for the correction.</param>
      /// <returns>Non-glossy measurement based on the gloss corrected spectral reflectance values.</returns>
      public static NonGlossyMeasurement GlossCorrectedMeasurement(this CM3600DInMeasurement includedMeasurement, double gloss60) => new NonGlossyMeasurement(includedMeasurement, gloss60);
   } //CM3600DExtensions

} //SELROTEC.GALMEREX.Fractal.Instruments
