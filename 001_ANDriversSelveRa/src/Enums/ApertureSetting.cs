namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Names the aperture, or area view, that is set. Unknown means it is unrecognised.
    /// </summary>
    public enum ApertureSetting
    {
        //Ultra Small Area View 
        USAV,
        //Small Area View
        SAV,
        //Large Area View
        LAV,
        //Extra Large Area View
        XLAV,
        //Medium Area View
        MAV,
        //Extra Ultra Small Area View
        XUSAV,
        //Variable Area View
        Variable,
        Unknown
    }
}
