// Stand-in for the host application's UI assembly (its connector interface, globals,
// script tunnel and stop dialog), which is not to be had: only what the connector calls.
using System;
using System.Data;
namespace MercatorUi.Interfaces
{
  public interface IFidelConnector
  {
    string GetClientVersion();
    void ReleaseFidelConnector();
    bool ConnectToServer(string mercatorFidelHost,string langue);
    DataTable ReadDataFromServerToAruba(string IdCli,MercatorApi.ApiLangues langue);
    bool ReadDataFromServer(string IdCli,string Alias,string langue);
    bool WriteDataToServerFromAruba(string IdCli,DataTable dataTable,MercatorApi.ApiLangues langue);
    bool WriteDataToServer(string IdCli,string Alias,string langue);
  }
}
namespace MercatorUi
{
  public static class Globals
  {
    public static int MercatorVersion=730;
    public static Interfaces.IFidelConnector FidelConnector=null;
    public static ScriptTunnel TunnelObject=new ScriptTunnel();
  }
  // The host's scripting runtime isn't here: no command runs and no cursor is open.
  public class ScriptTunnel
  {
    public void DoCmd(string command)
      {
      Console.WriteLine(command);
      }
    public object EvalProp(string expression)
      {
      return "";
      }
    public bool EvalBool(string expression)
      {
      return false;
      }
    public DataSet DataSetFromXml(string alias)
      {
      return null;
      }
  }
  public static class Dialogs
  {
    public static void Stop(string message)
      {
      Console.WriteLine(message);
      }
  }
}
