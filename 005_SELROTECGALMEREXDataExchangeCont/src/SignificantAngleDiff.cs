/*
 * Serializable enum for the significant angle difference; Both holds 0, so a default value means
 * Both.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  using System.Runtime.Serialization;

  [DataContract(Namespace = ContractsNamespace.Namespace)]
  public enum SignificantAngleDiff
  {
    [EnumMember]
    Face = 1,

    [EnumMember]
    Flop = 2,

    [EnumMember]
    Both = 0
  }
}
