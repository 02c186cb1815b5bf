// The host's part is played by the stubs' Globals and Dialogs; a stop message is read from standard output.
// One class, as the tests share the host's static globals.
using System;
using System.IO;
using MercatorApi;
using MercatorFidelClient;
using MercatorUi;
using Xunit;
namespace MercatorFidelClient.Tests
{
  public class FidelConnectorTests
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so each test captures standard output into its
    /// own writer, and the constructor sets the version back to 730 after tests that lower it to
    /// 729.
    /// </summary>
    StringWriter Output=new StringWriter();

    public FidelConnectorTests()
      {
      Globals.MercatorVersion=730;
      Console.SetOut(Output);
      }

    string Stopped()
      {
      // The stubbed Stop prints its message, so this returns the trimmed text printed since the
      // last call and clears the buffer. Each assertion therefore sees one message.
      string Message=Output.ToString().Trim();
      Output.GetStringBuilder().Clear();
      return Message;
      }

    /// <summary>
    /// This gives a connector whose connect attempt against localhost has already failed, with that
    /// stop message thrown away. The read and write tests use it to get past the connection checks.
    /// </summary>
    FidelConnector Connected()
      {
      FidelConnector Connector=new FidelConnector();
      Assert.False(Connector.ConnectToServer("localhost","FR"));
      Stopped();
      return Connector;
      }

    [Fact]
    public void AttachAndRelease()
      {
      FidelConnector Connector=new FidelConnector();
      // Creating a connector registers it in Globals.FidelConnector, and releasing it sets that
      // field back to null.
      Assert.Same(Connector,Globals.FidelConnector);
      Connector.ReleaseFidelConnector();
      Assert.Null(Globals.FidelConnector);
      }

    [Fact]
    public void ClientVersion()
      {
      Assert.Equal("1",new FidelConnector().GetClientVersion());
      }

    [Fact]
    public void ConnectFailsWithTheReason()
      {
      Assert.False(new FidelConnector().ConnectToServer("localhost","FR"));
      string Message=Stopped();
      // Dico hands ids back unchanged, so a failed connect stops with text that starts with the id
      // "87", and more text follows it.
      Assert.StartsWith("87",Message);
      Assert.True(Message.Length>2);

      // a second connector connects again while the first one's channel stays registered
      FidelConnector Second=Connected();
      Assert.False(Second.ConnectToServer("localhost","FR"));
      Assert.StartsWith("87",Stopped());

      // With version 729 instead of 730, the connector stops with just "8" rather than the connect
      // failure.
      Globals.MercatorVersion=729;
      Assert.False(new FidelConnector().ConnectToServer("localhost","FR"));
      Assert.Equal("8",Stopped());
      }

    [Fact]
    public void ReadIntoCursorChecks()
      {
      FidelConnector Connector=new FidelConnector();
      // The ids show the order of the checks: an empty IdCli gives 638, an empty alias 683, a
      // connector never connected 716, and one whose connect failed 759.
      Assert.False(Connector.ReadDataFromServer("","CARTE","FR"));
      Assert.Equal("638",Stopped());
      Assert.False(Connector.ReadDataFromServer("C1","","FR"));
      Assert.Equal("683",Stopped());
      Assert.False(Connector.ReadDataFromServer("C1","CARTE","FR"));
      Assert.Equal("716",Stopped());
      Assert.False(Connected().ReadDataFromServer("C1","CARTE","FR"));
      Assert.Equal("759",Stopped());

      Globals.MercatorVersion=729;
      Assert.False(new FidelConnector().ReadDataFromServer("C1","CARTE","FR"));
      Assert.Equal("8",Stopped());
      }

    [Fact]
    public void ReadTableWhenConnectionFailed()
      {
      // After a failed connect, the table read gives null where the other methods give false.
      Assert.Null(Connected().ReadDataFromServerToAruba("C1",ApiLangues.FR));
      Assert.Equal("759",Stopped());
      }

    [Fact]
    public void WriteCursorChecks()
      {
      FidelConnector Connector=new FidelConnector();
      Assert.False(Connector.WriteDataToServer("","CARTE","FR"));
      Assert.Equal("638",Stopped());
      Assert.False(Connector.WriteDataToServer("C1","CARTE","FR"));
      Assert.Equal("716",Stopped());
      }

    [Fact]
    public void WriteTableWhenConnectionFailed()
      {
      // The table write also stops with 759 after a failed connect.
      Assert.False(Connected().WriteDataToServerFromAruba("C1",new System.Data.DataTable("CARTE"),ApiLangues.FR));
      Assert.Equal("759",Stopped());
      }
  }
}
