/*
 * Serializable enum that classifies a market color instance for data-contract and binary
 * serialization; Unknown is 0, so an unset value reads as Unknown.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  using System;
  using System.Runtime.Serialization;

  [DataContract(Namespace = ContractsNamespace.Namespace)]
  [Serializable]
  public enum MarketColorInstanceType
  {
    [EnumMember]
    Unknown = 0,

    [EnumMember]
    Standard = 1,

    [EnumMember]
    Variant = 2,

    [EnumMember]
    CarMeasurement = 3,

    [EnumMember]
    Panel = 4,

    [EnumMember]
    Correlation = 5
  }
}
