/*
 * Data contract pairing an integer id with a message text; when unset, Id is 0 and Message is
 * null.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  using System.Runtime.Serialization;


  [DataContract(Namespace = ContractsNamespace.Namespace)]
  public class TraceableMessage
  {
    [DataMember]
    public int Id { get; set; }
    [DataMember]
    public string Message { get; set; }
  }
}
