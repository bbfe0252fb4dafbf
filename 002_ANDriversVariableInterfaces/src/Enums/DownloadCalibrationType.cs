/*
 * Selects which stored calibration reading DownloadCalibrationMeasurement returns; the members
 * count up from 0 to 7.
 */
namespace AN.Drivers.Variable.Interfaces.Enums {
  public enum DownloadCalibrationType
  {
      LabWhite = 0,
      LabGreen,
      LabTexture,
      LabBlack,
      FieldWhite,
      FieldGreen,
      FieldTexture,
      FieldBlack,
  }
}
