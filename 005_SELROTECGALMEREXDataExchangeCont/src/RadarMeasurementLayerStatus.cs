/*
 * Serializable enum for a radar measurement layer's status, usable with data-contract and binary
 * serialization; Unknown (0) is the default.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  using System;
  using System.Runtime.Serialization;

  [DataContract(Namespace = ContractsNamespace.Namespace)]
  [Serializable]
  public enum RadarMeasurementLayerStatus
  {
    [EnumMember]
    Unknown = 0,

    [EnumMember]
    Known = 1,

    [EnumMember]
    Optimized = 2,

    [EnumMember]
    Predicted = 3,

    [EnumMember]
    Copied = 4
  }
}
