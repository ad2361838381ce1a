/*
 * Covers the settings file and the WebSocket server's lifecycle. A missing key is restored with
 * one backup, and a Configurations subclass can read and save another file. A started server
 * greets clients and admits at most MaxClients, closing those past the limit. It refuses
 * connections once stopped, reports status and client counts through Info, and keeps a session
 * open after a message it cannot act on.
 */
using System.Net.WebSockets;
using System.Xml.Linq;
using Core;
using DallaDex;
using Xunit;

namespace BrameVex.Tests
{
    // Start the program, Start Server, Stop Server, Server Info.
    public class WebServerTests : JobTest
    {
        [Fact]
        public void StartProgram_MakesTheSettingsAndAddsTheMissingKeys()
        {
            // Reading a setting first leaves a default file with port 8181 on disk before keys are
            // removed from it.
            Assert.Equal("8181", new ConfigurationWebSocket().Port);
            var settings = XDocument.Load(ConfigurationConstants.ConfFile);
            settings.Root.Element("fiscalDevice").Elements("var").Single(x => (string)x.Attribute("key") == "uploadPass").Remove();
            settings.Root.Element("webSocket").Remove();
            settings.Save(ConfigurationConstants.ConfFile);
            // Backups are files in the settings folder whose path starts with the settings path
            // with ".config" replaced by "_", for example Pegasus_ for Pegasus.config.
            var backup = ConfigurationConstants.ConfFile.Replace(".config", "_");
            Func<int> backups = () => Directory.GetFiles(Path.GetDirectoryName(backup)).Count(file => file.StartsWith(backup));
            var backupsBefore = backups();

            // Without the keys, reading uploadPass or building a ConfigurationWebSocket throws;
            // after CreateMissingFields, uploadPass reads empty and the port reads 8181 again.
            Assert.Throws<MissingConfigurationVariableException>(() => new ConfigurationFiscalDevice().UploadPass);
            Assert.Throws<MissingConfigurationVariableException>(() => new ConfigurationWebSocket());
            DorleZo100Configurations.CreateMissingFields();

            Assert.Equal(backupsBefore + 1, backups());
            Assert.Equal("", new ConfigurationFiscalDevice().UploadPass);
            Assert.Equal("8181", new ConfigurationWebSocket().Port);
            new WebServer(new DorleZo100WebServerMessage()).Initialize();
        }

        private class OtherFileSettings : Configurations
        {
            /// <summary>
            /// Works on the fiscalDevice section of the given file instead of the shared settings
            /// file.
            /// </summary>
            public OtherFileSettings(string file) : base("fiscalDevice", file) { }
            public string SerialNo { get => GetStr("serialNo"); set => SetAttribute("serialNo", value); }
            public byte PortValue => GetByte("port");
        }

        [Fact]
        public void Settings_OnAnotherFile_AreReadAndSavedThere()
        {
            new ConfigurationFiscalDevice().SetPortANDIP("2", "");
            var settings = new OtherFileSettings(Folder + "Other.config");

            // The other file reads port 1 although the shared file was just set to 2, and the
            // serial saved there leaves the shared one empty, so the two files keep separate
            // values.
            Assert.Equal(1, settings.PortValue);
            settings.LogsFolder = Folder;
            settings.SerialNo = "DEV00000007";

            Assert.Equal(Folder, settings.LogsFolder);
            Assert.Equal("DEV00000007", settings.SerialNo);
            Assert.Equal("", new ConfigurationFiscalDevice().SerialNo);
            Assert.Equal("2", new ConfigurationFiscalDevice().Port);
        }

        [Fact]
        public async Task StartServer_GreetsTheClientAndShowsIt()
        {
            var port = SaveSettings();
            // SaveSettings chose port 1 with no IP, and giving both a port and an IP is refused.
            var refused = Assert.Throws<Exception>(() => new ConfigurationFiscalDevice().SetPortANDIP("1", "localhost"));
            Assert.Equal(Said("choose_port_or_ip"), refused.Message);
            StartServer();

            using var client = await Connect(port);

            Assert.Equal("{\"actionType\":\"successfulWSConnection\"}", await Receive(client));
            Assert.True(ScreenShows(Said("client_connected").Replace("{0}", "")));
        }

        [Fact]
        public async Task StartServer_PastMaxClients_ClosesTheNewClientOnly()
        {
            var port = SaveSettings();
            new ConfigurationWebSocket().MaxClients = "1";
            StartServer();
            using var first = await Connect(port);
            await Receive(first);

            using var second = await Connect(port);

            // The second client gets no greeting: the server closes it, so Receive returns null
            // and its state is CloseReceived, while the first stays open.
            Assert.Null(await Receive(second));
            Assert.Equal(WebSocketState.CloseReceived, second.State);
            Assert.Equal(WebSocketState.Open, first.State);
        }

        [Fact]
        public async Task StartServer_ManyClientsAtOnce_AdmitsOnlyMaxClients()
        {
            var port = SaveSettings();
            StartServer();
            ThreadPool.SetMinThreads(64, 64); // enough threads for the sessions to open at the same time

            // Thirty clients connect at once and each waits for a greeting; with the default of
            // five clients, only five are greeted and Info reports 5 of 5.
            var clients = await Task.WhenAll(Enumerable.Range(0, 30).Select(async _ => { var client = await Connect(port); return (client, answer: await Receive(client)); }));

            Assert.Equal(5, clients.Count(client => client.answer != null));
            Assert.Equal(string.Format(Said("server_info").Replace("\\n", "\n"), "Active", 5, 5), Server.Info());
            foreach (var client in clients)
                client.client.Dispose();
        }

        [Fact]
        public async Task StopServer_RefusesConnections()
        {
            var port = SaveSettings();
            StartServer();
            (await Connect(port)).Dispose();

            Server.Stop();

            // After Stop, the connect attempt itself throws a WebSocketException.
            await Assert.ThrowsAnyAsync<WebSocketException>(() => Connect(port));
        }

        [Fact]
        public async Task ServerInfo_NamesTheStatusAndTheClients()
        {
            var port = SaveSettings();
            // The dictionary text holds literal \n sequences that become newlines; its three
            // values are the status, the connected clients and the maximum.
            var info = Said("server_info").Replace("\\n", "\n");
            StartServer();
            Assert.Equal(string.Format(info, "Active", 0, 5), Server.Info());

            using var client = await Connect(port);
            await Receive(client);
            Assert.Equal(string.Format(info, "Active", 1, 5), Server.Info());

            Server.Stop();
            Assert.Equal(string.Format(info, "Inactive", 0, 5), Server.Info());
        }

        [Theory]
        [InlineData("not json")]
        [InlineData("{\"type\":\"z\"}")]
        public async Task AMessageThatIsNoSignRequest_StartsNoActionAndKeepsTheSession(string message)
        {
            var port = SaveSettings();
            StartServer();
            using var client = await Connect(port);
            await Receive(client);

            await Send(client, message);

            Assert.True(ScreenShows(": Exception thrown: Resources.MalformattedServerAction"));
            Assert.Equal(WebSocketState.Open, client.State);
        }
    }
}
