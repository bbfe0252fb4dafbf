namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using Enums = AN.Drivers.SelveRa.Enums;

    /// <summary>
    /// Contains descriptions for the extension methods.
    /// </summary>
    public static class SelveRaExtensionMethods
    {
        /// <summary>
        /// Converts a SelveRa <see cref="Enums.ApertureSetting"/> to a Fractals <see cref="Aperture"/> value.
        /// </summary>
        /// <param name="aperture">
        /// The SelveRa <see cref="Enums.ApertureSetting"/> to convert.
        /// </param>
        /// <returns>
        /// The converted <see cref="Aperture"/>.
        /// </returns>
        public static Aperture ToFractal(this Enums.ApertureSetting aperture)
        {
            // Maps the driver aperture to the Fractal aperture. UnknownAperture becomes NONE,
            // while values without a mapping become UNKNOWN.
            switch (aperture)
            {
                case Enums.ApertureSetting.D25:
                    return Aperture.A25;

                case Enums.ApertureSetting.D8:
                    return Aperture.A8;

                case Enums.ApertureSetting.MAV:
                    return Aperture.MAV;

                case Enums.ApertureSetting.UnknownAperture:
                    return Aperture.NONE;

                case Enums.ApertureSetting.SmallOut:
                    return Aperture.SA3x5;

                default:
                    return Aperture.UNKNOWN;
            }
        }
    }
}
