/*
 * Data contract describing a variant by its face and flop texts and the significant angle
 * difference.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  using System.Runtime.Serialization;

  [DataContract(Namespace = ContractsNamespace.Namespace)]
  public class VariantDescription
  {
    /// <summary>
    /// Callers can set values only here; deserialization fills the private setters without running
    /// this constructor.
    /// </summary>
    public VariantDescription(string faceDescription, string flopDescription, SignificantAngleDiff significantAngleDifference)
    {
      this.FaceDescription = faceDescription;
      this.FlopDescription = flopDescription;
      this.SignificantAngleDifference = significantAngleDifference;
    }

    [DataMember]
    public string FaceDescription { get; private set; }

    [DataMember]
    public string FlopDescription { get; private set; }

    [DataMember]
    public SignificantAngleDiff SignificantAngleDifference { get; private set; }
  }
}
