/*
 * Data contract that carries optional texture readings as nullable doubles; any reading left unset
 * stays null and serializes as a nil element.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  using System.Runtime.Serialization;

  [DataContract(Namespace = ContractsNamespace.Namespace)]
  public class TextureInfo
  {
    [DataMember]
    public double? DiffuseCoarseness { get; set; }

    [DataMember]
    public double? Coarseness { get; set; }

    [DataMember]
    public double? Glints25 { get; set; }

    [DataMember]
    public double? Glints45 { get; set; }

    [DataMember]
    public double? Glints75 { get; set; }

  }
}
