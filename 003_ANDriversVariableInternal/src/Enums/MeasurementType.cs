/*
 * Assigns explicit codes to measurement modes: 0 through 9 are contiguous, and the tile types sit
 * apart at 98 and 99.
 */
namespace AN.Drivers.Variable.Internal.Enums
{
    internal enum MeasurementType
    {
        Regular=0,
        Worklist=1,
        Strict=2,
        NoCamera=3,
        UnRotated=4,
        Rotated=5,
        FieldWhiteFirst=6,
        FieldGreenFirst=7,
        FieldWhiteRepeat=8,
        FieldGreenRepeat=9,

        FieldTextureTile=98,
        FieldBlackTile=99,
    }
}
