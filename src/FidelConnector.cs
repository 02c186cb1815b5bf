/*
 * Connects to a remote IRemoteFidel server over a .NET Remoting TCP channel and exchanges one
 * record per call, keyed by a client id. The record is passed either as a DataTable (the Aruba
 * entry points, which pass a null alias) or through a named alias driven by
 * MercatorUi.Globals.TunnelObject. ConnectToServer must succeed first, because it sets the Channel
 * and Fidel fields that every read and write checks. Each request builds a parameter string from
 * the padded id, the current time and an Xsha1 of both, then encrypts it with CryptorEngine. The
 * reply is judged by its length, a three-character prefix or an exact string, and failures are
 * shown through Dialogs.Stop.
 */
using System;
using System.Data;
using System.IO;
namespace MercatorFidelClient
{

 
  public partial class FidelConnector:MercatorUi.Interfaces.IFidelConnector
  {
    /// <summary>
    /// Remote proxy set by ConnectToServer. It is null when no connect has been made or the last
    /// connect failed, and reads and writes stop with a message while it is null.
    /// </summary>
    MercatorFidel.IRemoteFidel Fidel            =null;
    /// <summary>
    /// Kept after registration so that a later ConnectToServer can unregister it before creating a
    /// new one.
    /// </summary>
    System.Runtime.Remoting.Channels.Tcp.TcpChannel Channel =null;
    /// <summary>
    /// Holds the table for Aruba reads. ReadDataFromServer sets it only when Alias is null, and
    /// ReadDataFromServerToAruba clears it before each call so an earlier table is never returned.
    /// </summary>
    System.Data.DataTable DataTable_Returned    =null;  
    /// <summary>
    /// Language code that Iif_langue uses to pick one of four message texts. Each public call
    /// overwrites it with its own langue argument.
    /// </summary>
    string Langue=Dico("2860");
    /// <summary>
    /// Evaluated once at construction. When the Mercator version is below 730, ConnectToServer and
    /// ReadDataFromServer stop at once with a message.
    /// </summary>
    bool bCurrentVersion = MercatorUi.Globals.MercatorVersion>=730;

    //****************************************************************************************************************
    public FidelConnector()
    {
      // Publishes this instance as the global connector until ReleaseFidelConnector sets the
      // global back to null.
      MercatorUi.Globals.FidelConnector=this;
    }
    //------------------------------------------------------------------
    public string GetClientVersion()
      {
      return Dico("1");
      }
    //---------------------------------------------------------------------------------------------------
    public void ReleaseFidelConnector()
      {
      MercatorUi.Globals.FidelConnector=null;
      }
    //------------------------------------------------------------------
    public bool ConnectToServer(string mercatorFidelHost,string langue)
      // returns true is the connection is ok
      {
      if(!bCurrentVersion)
        {
        MercatorUi.Dialogs.Stop(Dico("8"));
        return false;
        }

      Langue=langue;

      // The old channel is unregistered only if the registry still holds this same object under
      // its name. This lets a repeated connect register a fresh channel.
      if(Channel!=null)
        {
        if(System.Runtime.Remoting.Channels.ChannelServices.GetChannel(Channel.ChannelName)==Channel)
          {
          System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(Channel);
          }
        Channel=null;
        }
      // Registration errors are swallowed, so Channel is non-null after this block even if
      // registration failed. The later Channel checks only show that a connect was attempted.
      try
        {
        Channel       = new       System.Runtime.Remoting.Channels.Tcp.TcpChannel();
        System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(Channel,false);
        }
      catch
        {
        } 
      string Version="";
      try
        {
        // GetObject only builds a proxy from the Dico pieces around the host. No traffic happens
        // until GetServerVersion, so an unreachable server fails there and lands in the catch.
        Fidel=(MercatorFidel.IRemoteFidel)System.Activator.GetObject(typeof(MercatorFidel.IRemoteFidel),Dico("49")+mercatorFidelHost+Dico("62"));

        Version=Fidel.GetServerVersion();
        }
      catch(Exception e)
        {
        Fidel=null;
        MercatorUi.Dialogs.Stop(MercatorApi.Api.Iif_langue(Langue,Dico("87"),Dico("174"),Dico("259"),Dico("370"))+e.Message);
        return false;
        }

      // The server version must match one exact string. Any other version leaves Fidel null, so
      // later reads and writes stop at their Fidel check.
      if(Version!=Dico("473"))
        {
        Fidel=null;
        MercatorUi.Dialogs.Stop(Dico("480"));
        return false;
        }
      return true;
      }
    //---------------------------------------------------------------------------------------------------

    //-------------------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------------
    public DataTable ReadDataFromServerToAruba(string IdCli,MercatorApi.ApiLangues langue)
      // returns the table read from the server or null if something's gone wrong

      {
      DataTable_Returned=null;
      // A null Alias selects Aruba mode, where the record goes to DataTable_Returned instead of
      // the tunnel. A false result becomes a null return.
      if(!ReadDataFromServer(IdCli,null,langue.ToString()))
        {
        return null;
        }
      return DataTable_Returned;
      }
    //---------------------------------------------------------------------------------------------------
    public bool ReadDataFromServer(string IdCli,string Alias,string langue)
      // returns false is something's gone wrong

      {
      if(!bCurrentVersion)
        {
        MercatorUi.Dialogs.Stop(Dico("8"));
        return false;
        }
      Langue=langue;
      // Only an empty string counts as missing here, because a null Alias is the valid Aruba mode.
      if(IdCli=="")
        {
        MercatorUi.Dialogs.Stop(Dico("638"));
        return false;
        }
      if(Alias=="")
        {
        MercatorUi.Dialogs.Stop(Dico("683"));
        return false;
        }
      if(Channel==null)
        {
        MercatorUi.Dialogs.Stop(Dico("716"));
        return false;
        }
      if(Fidel==null)
        {
        MercatorUi.Dialogs.Stop(Dico("759"));
        return false;
        }
      // One time snapshot is used twice in Para, so the clear timestamp and the one inside the
      // hash always agree.
      DateTime Now=System.DateTime.Now;

      // PadRight(10) turns an id such as "42" into "42" plus eight spaces, both in clear text and
      // in the Xsha1 input. Ids longer than 10 characters pass unchanged.
      string Para=Dico("852")+IdCli.PadRight(10)+Dico("869")+Now.ToString(Dico("910"))+Dico("949")+MercatorApi.Api.Xsha1(IdCli.PadRight(10)+Dico("984")+Now.ToString(Dico("910")))+Dico("989");
      
      // The key is set on the static engine only for this Encrypt call and then reset to empty, so
      // these three lines must stay together.
      MercatorCryptorEngine.CryptorEngine.SecurityKey=Dico("1002");
      Para=MercatorCryptorEngine.CryptorEngine.Encrypt(Para,false);
      MercatorCryptorEngine.CryptorEngine.SecurityKey="";

      //*** On envoie au serveur la carte à laquelle on veut accéder
      string Result="";
      try
        {
        Result=Fidel.ReadData(Para);
        }
      catch(Exception e)
        {
        MercatorUi.Dialogs.Stop(MercatorApi.Api.Iif_langue(Langue,Dico("1051"),Dico("1170"),Dico("1277"),Dico("1392"))+e.Message);
        return false;
        }

      // C'est OK ?
      if(Result.Length<4)
        {
        // Replies shorter than 4 characters are rejected. This check also guarantees that the
        // Substring(0,3) below is in range.
        MercatorUi.Dialogs.Stop(MercatorApi.Api.Iif_langue(Langue,Dico("1051"),Dico("1170"),Dico("1277"),Dico("1392"))+MercatorApi.Api.Iif_langue(Langue,Dico("1509"),Dico("1550"),Dico("1585"),Dico("1626")));
        return false;
        }
      // A fixed three-character prefix marks a server-side error, and the text after it is shown
      // to the user.
      if(Result.Substring(0,3)==Dico("1667"))
        {
        MercatorUi.Dialogs.Stop(MercatorApi.Api.Iif_langue(Langue,Dico("1051"),Dico("1170"),Dico("1277"),Dico("1392"))+Result.Substring(3,Result.Length-3));
        return false;
        }

      // This exact reply means there is no data. Aruba mode then returns an empty, non-null table,
      // alias mode writes nothing, and both report success.
      if(Result==Dico("1674"))
        {
        if(Alias==null)
          {
          DataTable_Returned=new System.Data.DataTable();
          }
        return true;
        }


      /// on lit la chaîne retourée et on la copie dans un DataSet

      StringReader TextReader=new StringReader(Result);

      System.Data.DataSet DataSet=new System.Data.DataSet();
      try
        {
        // Any other reply is parsed as an XML DataSet, and parse errors are reported with the
        // exception text.
        DataSet.ReadXml(TextReader);
        }
      catch(Exception e)
        {
        MercatorUi.Dialogs.Stop(MercatorApi.Api.Iif_langue(Langue,Dico("1051"),Dico("1170"),Dico("1277"),Dico("1392"))+Dico("1685")+e.Message);
        return false;

        }
      finally
        {
        TextReader.Dispose();
        }
      // Only the first row of the first table is used, so a reply with no table or no row is an
      // error.
      if(DataSet.Tables.Count==0||DataSet.Tables[0].Rows.Count==0)
        {
        MercatorUi.Dialogs.Stop(MercatorApi.Api.Iif_langue(Langue,Dico("1051"),Dico("1170"),Dico("1277"),Dico("1392"))+Dico("1726"));
        return false;
        }

      DataRow Rd=DataSet.Tables[0].Rows[0];

      if(Alias==null)
        {
        // mode Aruba

        DataTable_Returned=DataSet.Tables[0];
        }
      else
        {

        // on boucle sur toutes les colonnes
        string Write="";
        // When the alias equals a fixed name (compared case-insensitively), the leading command
        // piece is skipped and every column uses the second formatting branch below.
        if(Alias.ToLower()!=Dico("1763"))
          {
          Write=Write+Dico("1766")+Alias+Dico("1781");
          }
        Write=Write+Dico("1788");
        // All columns are gathered into one command string, and that string is sent to the tunnel
        // in a single DoCmd.
        foreach(System.Data.DataColumn Dc in DataSet.Tables[0].Columns)
          {
          string Col="";

          // One column name, compared in upper case, is never transferred.
          if(Dc.ColumnName.ToUpper()!=Dico("1928"))
            {
            if(Alias.ToLower()!=Dico("1763"))
              {
              // Type dispatch. A column of any type not listed leaves Col empty and is dropped at
              // the Col check below.
              if(Dc.DataType==typeof(string))
                {
                // Before the value is wrapped in delimiter pieces, each occurrence of one Dico
                // substring in it is replaced by another.
                Col=Col+Dico("1941")+Dc.ColumnName+Dico("1958")+(Rd[Dc.ColumnName]).ToString().Replace(Dico("1973"),Dico("1976"))+Dico("1973");
                }
              else if(Dc.DataType==typeof(bool))
                {
                Col=Col+Dico("1941")+Dc.ColumnName+Dico("1999")+MercatorApi.Api.Iif(System.Convert.ToBoolean(Rd[Dc.ColumnName]),Dico("2012"),Dico("2019"));
                }
              else if(Dc.DataType==typeof(int)||Dc.DataType==typeof(long)||Dc.DataType==typeof(double)||Dc.DataType==typeof(float)||Dc.DataType==typeof(decimal))
                {
                // Numbers are printed with the current culture, and one Dico substring is then
                // replaced. For example, 3.5 under a comma-decimal culture prints "3,5" before the
                // replacement.
                Col=Col+Dico("1941")+Dc.ColumnName+Dico("1999")+(Rd[Dc.ColumnName]).ToString().Replace(Dico("2026"),Dico("2029"));
                }
              else if(Dc.DataType==typeof(System.DateTime))
                {
                // date mini
                if(System.Convert.ToDateTime(Rd[Dc.ColumnName])==new DateTime(1900,1,1,0,0,0))
                  {
                  // A value of 1900-01-01 00:00 is treated as the empty date and gets a fixed
                  // expression. Any other date takes the formatted branch below.
                  Col=Col+Dico("1941")+Dc.ColumnName+Dico("2032")+Alias+Dico("2029")+Dc.ColumnName+Dico("2065");
                  }

                if(Dc.DataType==typeof(System.DateTime))
                  {
                  if(System.Convert.ToDateTime(Rd[Dc.ColumnName])!=new DateTime(1900,1,1,0,0,0))
                    {
                    // Non-empty dates are written as two formatted parts, using the date format
                    // keys 2133 and 2179, joined by a fixed piece.
                    Col=Col+
                      Dico("1941")+Dc.ColumnName+Dico("2032")+Alias+Dico("2029")+Dc.ColumnName+Dico("2116")+
                      System.Convert.ToDateTime(Rd[Dc.ColumnName]).ToString(Dico("2133"))+
                      Dico("2172")+
                      System.Convert.ToDateTime(Rd[Dc.ColumnName]).ToString(Dico("2179"))+
                      Dico("2200");
                    }
                  }
                }
              }
            else
              {
              // Same type dispatch as above, but values are written without the per-column prefix
              // and use other separator pieces.
              if(Dc.DataType==typeof(string))
                {
                Col=Col+Dc.ColumnName+Dico("2207")+(Rd[Dc.ColumnName]).ToString().Replace(Dico("1973"),Dico("1976"))+Dico("2216");
                }
              else if(Dc.DataType==typeof(bool))
                {
                Col=Col+Dc.ColumnName+Dico("2223")+MercatorApi.Api.Iif(System.Convert.ToBoolean(Rd[Dc.ColumnName]),Dico("2012"),Dico("2019"));
                }
              else if(Dc.DataType==typeof(int)||Dc.DataType==typeof(long)||Dc.DataType==typeof(double)||Dc.DataType==typeof(float)||Dc.DataType==typeof(decimal))
                {
                Col=Col+Dc.ColumnName+Dico("2223")+(Rd[Dc.ColumnName]).ToString().Replace(Dico("2026"),Dico("2029"));
                }
              else if(Dc.DataType==typeof(System.DateTime))
                {
                // date mini
                if(System.Convert.ToDateTime(Rd[Dc.ColumnName])==new DateTime(1900,1,1,0,0,0))
                  {
                  Col=Col+Dc.ColumnName+Dico("2230")+Alias+Dico("2029")+Dc.ColumnName+Dico("2065");
                  }

                if(Dc.DataType==typeof(System.DateTime))
                  {
                  if(System.Convert.ToDateTime(Rd[Dc.ColumnName])!=new DateTime(1900,1,1,0,0,0))
                    {
                    Col=Col+
                      Dc.ColumnName+Dico("2230")+Alias+Dico("2029")+Dc.ColumnName+Dico("2116")+
                      System.Convert.ToDateTime(Rd[Dc.ColumnName]).ToString(Dico("2133"))+
                      Dico("2172")+
                      System.Convert.ToDateTime(Rd[Dc.ColumnName]).ToString(Dico("2179"))+
                      Dico("2257");
                    }
                  }
                }
              }
            }
          // Columns that produced no text, whether the excluded name or an unsupported type, add
          // nothing to the command.
          if(Col!="")
            {
            Write=Write+Dico("2262")+Alias+Dico("2029")+Dc.ColumnName+Dico("2281")+Col+Dico("2304");
            }
          }

        Write=Write+Dico("2325");

        // Without a tunnel object the command is built but never sent, and the method still
        // returns true.
        if(MercatorUi.Globals.TunnelObject!=null)
          {
          MercatorUi.Globals.TunnelObject.DoCmd(Write);
          // After the command runs, a tunnel property is read for its error text. Any non-empty
          // text fails the read.
          string TunnelError=MercatorUi.Globals.TunnelObject.EvalProp(Dico("2376")).ToString();
          if(TunnelError!="")
            {
            MercatorUi.Dialogs.Stop(Dico("2395")+TunnelError);
            return false;
            }
          }
        }
      return true;
      }
    //---------------------------------------------------------------------------------------------------




    //---------------------------------------------------------------------------------------------------
    public bool WriteDataToServerFromAruba(string IdCli,System.Data.DataTable dataTable,MercatorApi.ApiLangues langue)
      // returns true is something's ok
      {
      // A null Alias selects Aruba mode, in which the given table is serialized and sent.
      return WriteDataToServer(IdCli,null,dataTable,langue.ToString());
      }

    //-------------------------------------------------------------------
    public bool WriteDataToServer(string IdCli,string Alias,string langue)
      // returns false is something's gone wrong
      {
      // A null dataTable makes the core method take the record from the alias instead.
      return WriteDataToServer(IdCli,Alias,null,langue);
      }

    //-------------------------------------------------------------------
    bool WriteDataToServer(string IdCli,string Alias,System.Data.DataTable dataTable,string langue)
      // returns false is something's gone wrong
      {
      Langue=langue;

      if(IdCli=="")
        {
        MercatorUi.Dialogs.Stop(Dico("638"));
        return false;
        }
      if(Channel==null)
        {
        MercatorUi.Dialogs.Stop(Dico("716"));
        return false;
        }

      if(Fidel==null)
        {
        MercatorUi.Dialogs.Stop(Dico("759"));
        return false;
        }

      // Alias checks run only when no table is given, that is, in alias mode.
      if(dataTable==null)
        {

        // The special alias that reading accepts is refused for writing.
        if(Alias.ToLower()==Dico("1763"))
          {
          MercatorUi.Dialogs.Stop(Dico("2468"));
          return false;
          }


        if(Alias=="")
          {
          MercatorUi.Dialogs.Stop(Dico("683"));
          return false;
          }

        // on vérifie que l'alias existe
        if(!MercatorUi.Globals.TunnelObject.EvalBool(Dico("2563")+Alias+Dico("2576")))
          {
          MercatorUi.Dialogs.Stop(Dico("2581"));
          return false;
          }
        }



      DateTime Now;

      string Write;
      if(Alias==null)
        {
        // mode Aruba
        using(System.IO.StringWriter writer=new System.IO.StringWriter())
          {
          // WriteSchema sends column types along with the data.
          dataTable.WriteXml(writer,System.Data.XmlWriteMode.WriteSchema);
          Write=writer.ToString();
          }
        }
      else
        {
        // Table ou vue
        System.Data.DataSet DataSet=MercatorUi.Globals.TunnelObject.DataSetFromXml(Alias);
        // At least one row is required, although the whole first table is serialized.
        if(DataSet==null||DataSet.Tables.Count==0||DataSet.Tables[0].Rows.Count==0)
          {
          MercatorUi.Dialogs.Stop(Dico("1726"));
          return false;
          }
        using(System.IO.StringWriter writer=new System.IO.StringWriter())
          {
          DataSet.Tables[0].WriteXml(writer,System.Data.XmlWriteMode.WriteSchema);
          Write=writer.ToString();
          }

        }
      // The timestamp is taken after serialization, just before the request is built.
      Now=System.DateTime.Now;

      // The header is the same as in ReadDataFromServer, with the serialized XML appended between
      // two fixed pieces.
      string Para=Dico("852")+IdCli.PadRight(10)+Dico("869")+Now.ToString(Dico("910"))+Dico("949")+MercatorApi.Api.Xsha1(IdCli.PadRight(10)+Dico("984")+Now.ToString(Dico("910")))+Dico("2620")+Write+Dico("2651");


      MercatorCryptorEngine.CryptorEngine.SecurityKey=Dico("1002");
      Para=MercatorCryptorEngine.CryptorEngine.Encrypt(Para,false);
      MercatorCryptorEngine.CryptorEngine.SecurityKey="";

      //*** On envoie au serveur la carte à laquelle on veut accéder
      string Result="";
      try
        {
        Result=Fidel.WriteData(Para);
        }
      catch(Exception e)
        {
        MercatorUi.Dialogs.Stop(MercatorApi.Api.Iif_langue(Langue,Dico("1051"),Dico("1170"),Dico("1277"),Dico("1392"))+e.Message);
        return false;
        }

      // C'est OK ?
      if(Result==Dico("2672"))
        {
        // Only an exact match with the success reply returns true.
        return true;
        }
      if(Result.Length<4)
        {
        MercatorUi.Dialogs.Stop(MercatorApi.Api.Iif_langue(Langue,Dico("1051"),Dico("1170"),Dico("1277"),Dico("1392"))+MercatorApi.Api.Iif_langue(Langue,Dico("1509"),Dico("2677"),Dico("1585"),Dico("1626")));
        return false;
        }
      if(Result.Substring(0,3)==Dico("1667"))
        {
        MercatorUi.Dialogs.Stop(MercatorApi.Api.Iif_langue(Langue,Dico("1051"),Dico("1170"),Dico("1277"),Dico("1392"))+Result.Substring(3,Result.Length-3));
        return false;
        }
      // A reply of 4 or more characters that has no error prefix and is not the success string is
      // still reported as a failure, with a generic message.
      MercatorUi.Dialogs.Stop(MercatorApi.Api.Iif_langue(Langue,Dico("1051"),Dico("1170"),Dico("1277"),Dico("1392"))+MercatorApi.Api.Iif_langue(Langue,Dico("2714"),Dico("2749"),Dico("2782"),Dico("2823")));
      return false;
      }
    }
}
