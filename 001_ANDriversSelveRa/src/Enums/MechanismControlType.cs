namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Explicit values from 0 to 5 set how far port and aperture are motor driven. Keep the numbers
    /// stable.
    /// </summary>
    public enum MechanismControlType
    {
        /// <summary>
        /// The control of both SPEC Port and Aperture are motor driven, no manual intervention is required:
        /// SF600,
        /// DC800,
        /// DC550,
        /// DFlash100 CHK
        /// </summary>
        FullyAutomated = 0,
        
        /// <summary>
        /// Although the Spec Port and Aperture are not adjustable, Macbeth LINK reports them to the user. An example of this would be:
        /// SF450
        /// </summary>
        NotAdjustable = 1,
        
        /// <summary>
        /// Sensor detects the SPEC Port position and Aperture but manual adjustment is required. 
        /// An example of this is the SF500.
        /// </summary>
        ManuallyAdjustedWithSensor = 2,
        
        /// <summary>
        /// Sensor detects SPEC Port and Aperture. A motor fully controls the SPEC Port, but Aperture switching is manual. Examples of this are:
        /// SF300 with SF-8,
        /// SF300 with SF-2
        /// </summary>
        AutomatedAdjustedWithSensor = 3,
        
        /// <summary>
        /// The SPEC Port is electronically controlled but the Aperture is manually controlled: 
        /// SF500 with SF-22.
        /// </summary>
        AutomatedManuallyAdjustedWithoutSensor = 4,
        
        /// <summary>
        /// Manual SPEC Port and Aperture control:
        /// SF300 with SF-7 and SF-9
        /// </summary>
        ManuallyAdjustedWithoutSensor = 5
    }
}
