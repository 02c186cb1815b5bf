// Stand-in for the loyalty server's remoting contract; the server hands it in through Remoting,
// and no server replacement is written: its address and protocol are among the hidden strings.
namespace MercatorFidel
{
  public interface IRemoteFidel
  {
    string GetServerVersion();
    string ReadData(string para);
    string WriteData(string para);
  }
}
