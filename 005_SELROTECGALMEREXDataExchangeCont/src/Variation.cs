/*
 * Data contract naming a variation and its suffix; both strings are null until set.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  using System.Runtime.Serialization;

  [DataContract(Namespace = ContractsNamespace.Namespace)]
  public class Variation
  {
    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Suffix { get; set; }
  }
}
