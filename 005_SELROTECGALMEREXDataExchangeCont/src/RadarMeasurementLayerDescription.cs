/*
 * Plain enum naming radar measurement layers; it carries no data-contract attributes.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  public enum RadarMeasurementLayerDescription
  {
    Unknown = 0,

    Basecoat = 1,

    Clearcoat = 2,

    Primer = 3,

    Substrate = 4
  }
}
