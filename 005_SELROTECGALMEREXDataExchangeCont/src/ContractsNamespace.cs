/*
 * Holds the shared XML namespace that the data contracts serialize under.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  public static class ContractsNamespace
  {
    public const string Namespace = "http://schemas.galmerex.example/DataExchange/";
  }
}
