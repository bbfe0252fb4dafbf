/*
 * Serializable enum for the physical model; None (0) is what an unset field holds.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  using System.Runtime.Serialization;

  [DataContract(Namespace = ContractsNamespace.Namespace)]
  public enum PhysicalModel
  {
    [EnumMember]
    None = 0,

    [EnumMember]
    Solid = 1,

    [EnumMember]
    Effect = 2
  }
}
