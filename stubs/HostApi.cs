// Stand-in for the host application's API assembly: its languages and the helpers the connector calls.
using System.Security.Cryptography;
using System.Text;
namespace MercatorApi
{
  public enum ApiLangues { FR, NL, EN, DE }
  public static class Api
  {
    public static string Iif_langue(string langue,string fr,string nl,string en,string de)
      {
      switch(langue)
        {
        case "NL": return nl;
        case "EN": return en;
        case "DE": return de;
        default: return fr;
        }
      }
    public static object Iif(bool condition,object ifTrue,object ifFalse)
      {
      return condition?ifTrue:ifFalse;
      }
    public static string Xsha1(string text)
      {
      using(SHA1 Sha1=SHA1.Create())
        {
        StringBuilder Hex=new StringBuilder();
        foreach(byte b in Sha1.ComputeHash(Encoding.UTF8.GetBytes(text)))
          Hex.Append(b.ToString("x2"));
        return Hex.ToString();
        }
      }
  }
}
