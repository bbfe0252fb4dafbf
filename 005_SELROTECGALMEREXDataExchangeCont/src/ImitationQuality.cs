/*
 * Serializable enum that rates imitation quality, from Good (1) to Bad (3), on the wire.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  using System.Runtime.Serialization;

  [DataContract(Namespace = ContractsNamespace.Namespace)]
  public enum ImitationQuality
  {
    [EnumMember]
    Good = 1,

    [EnumMember]
    Reasonable = 2,

    [EnumMember]
    Bad = 3
  }
}
