namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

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
            // Maps the driver aperture to the Fractal aperture of the same name; Unknown becomes
            // Undefined.
            switch (aperture)
            {
                case Enums.ApertureSetting.USAV:
                    return Aperture.USAV;

                case Enums.ApertureSetting.SAV:
                    return Aperture.SAV;

                case Enums.ApertureSetting.LAV:
                    return Aperture.LAV;

                case Enums.ApertureSetting.XLAV:
                    return Aperture.XLAV;

                case Enums.ApertureSetting.MAV:
                    return Aperture.MAV;

                case Enums.ApertureSetting.XUSAV:
                    return Aperture.XUSAV;

                case Enums.ApertureSetting.Variable:
                    return Aperture.Variable;

                default:
                    return Aperture.Undefined;
            }
        }
    }
}
