// The host's part, and no more: it creates the connector, connects, runs one command and releases it.
// usage: mono Example.exe HOST LANGUE COMMAND IDCLI [ALIAS|FILE]
using System;
using System.Data;
using MercatorFidelClient;
namespace Example
{
  class Program
  {
    static int Main(string[] args)
      {
      // With fewer than four arguments the program prints the usage line and exits with 1 before
      // it creates any connector.
      if(args.Length<4)
        {
        Console.WriteLine("usage: Example.exe HOST LANGUE read|read-table|write|write-table IDCLI [ALIAS|FILE]");
        return 1;
        }
      // The fifth argument is optional. Without it, Argument is null and is passed on as it
      // stands: as the alias for read and write, or as the file for write-table.
      string Langue=args[1],IdCli=args[3],Argument=args.Length>4?args[4]:null;
      FidelConnector Connector=new FidelConnector();
      Console.WriteLine(Connector.GetClientVersion());
      // The bool this returns is not checked, so the chosen command below is called whether or not
      // the connection succeeded.
      Connector.ConnectToServer(args[0],Langue);

      bool Ok=false;
      switch(args[2])
        {
        case "read":
          Ok=Connector.ReadDataFromServer(IdCli,Argument,Langue);
          break;
        case "read-table":
          // The table commands take the language as an ApiLangues value, parsed from the same text
          // that read and write get as a string.
          DataTable Table=Connector.ReadDataFromServerToAruba(IdCli,ApiLangue(Langue));
          Ok=Table!=null;
          if(Ok)
            {
            // The table is printed as XML on standard output, ahead of the final True.
            Table.WriteXml(Console.Out);
            }
          break;
        case "write":
          Ok=Connector.WriteDataToServer(IdCli,Argument,Langue);
          break;
        case "write-table":
          DataSet DataSet=new DataSet();
          DataSet.ReadXml(Argument);
          // Only the first table of the DataSet loaded from FILE is sent.
          Ok=Connector.WriteDataToServerFromAruba(IdCli,DataSet.Tables[0],ApiLangue(Langue));
          break;
        default:
          // An unknown command leaves Ok false, so the connector is still released and the exit
          // code is 1.
          Console.WriteLine("unknown command: "+args[2]);
          break;
        }
      Console.WriteLine(Ok);
      Connector.ReleaseFidelConnector();
      return Ok?0:1;
      }

    static MercatorApi.ApiLangues ApiLangue(string langue)
      {
      // Enum.Parse is case-sensitive here: "NL" gives ApiLangues.NL, while "nl" or "IT" throws
      // instead of returning a value.
      return (MercatorApi.ApiLangues)Enum.Parse(typeof(MercatorApi.ApiLangues),langue);
      }
  }
}
