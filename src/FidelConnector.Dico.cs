// Stand-in for the hidden string table of FidelConnector, which these sources don't hold:
// each id is handed back unchanged; nothing is decoded.
namespace MercatorFidelClient
{
  public partial class FidelConnector
  {
    static string Dico(string id)
      {
      return id;
      }
  }
}
