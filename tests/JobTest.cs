/*
 * Base for every test class here. The static constructor prepares shared files, encodings and PATH
 * once, and each instance deletes the saved settings and owns a fresh temporary folder, which
 * Dispose removes together with any WebServer. Tests call SaveSettings, then StartServer, then
 * Connect, Send and Receive, while ScreenShows polls what the server raised for display. The
 * assembly attribute stops parallel runs because the settings file, environment variables and PATH
 * belong to the whole process.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Core;
using DallaDex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrameVex.Tests
{
    // Puts the shipped settings and dictionaries where the code's Windows paths point on Linux, puts stubs/ (cmd.exe)
    // at the front of PATH, and gives each test a new Pegasus.config and its own folder.
    public abstract class JobTest : IDisposable
    {
        /// <summary>
        /// Ends in '/' so callers append names directly.
        /// </summary>
        protected readonly string Folder = Directory.CreateTempSubdirectory("bramevex").FullName + "/";
        protected readonly List<string> ScreenMessages = new List<string>();
        protected WebServer Server;

        static JobTest()
        {
            var shipped = AppContext.BaseDirectory;
            var code = ConfigurationConstants.AssemblyDirectory();
            // Passing true overwrites copies from earlier runs; backslashes are no separator on
            // Linux, so the dictionary targets become file names that contain backslashes.
            File.Copy(shipped + "PegasusInit.config", ConfigurationConstants.ConfFileInit, true);
            File.Copy(shipped + "Dictionary/Dictionary.config", code + "\\Dictionary\\Dictionary.config", true);
            File.Copy(shipped + "Core/Dictionary/Dictionary.config", code + "\\Core\\Dictionary\\Dictionary.config", true);
            // Makes the Windows code pages available to Encoding.GetEncoding under .NET.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Four levels above the test binaries is taken as the repository root, and ':' is the
            // Unix PATH separator; putting stubs first makes its executables found before system
            // ones.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(shipped + "../../../../stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        protected JobTest()
        {
            // Each test starts without the settings file, so defaults are created anew, as the
            // start-program test relies on.
            File.Delete(ConfigurationConstants.ConfFile);
        }

        public void Dispose()
        {
            Server?.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
                // the server may still be logging a session that closes
            }
        }

        // The settings as StartSever saves them, with a real device serial and folders under this test's folder.
        protected int SaveSettings(string serial = "DEV00000042")
        {
            // The returned port is the one saved in the settings, so callers can connect to the
            // server that reads it.
            var port = FreePort();
            Directory.CreateDirectory(Folder + "logs");
            Directory.CreateDirectory(Folder + "device");
            var config = new ConfigurationWebSocket();
            var fiscalDeviceConfig = new ConfigurationFiscalDevice();
            config.Port = port.ToString();
            config.LogsFolder = Folder + "logs/";
            fiscalDeviceConfig.FiscalDeviceFolder = Folder + "device/";
            fiscalDeviceConfig.BackUpPath = "";
            fiscalDeviceConfig.SerialNo = serial;
            // Port "1" with an empty IP, because setting both is refused with choose_port_or_ip.
            fiscalDeviceConfig.SetPortANDIP("1", "");
            fiscalDeviceConfig.Key = "KEY";
            fiscalDeviceConfig.Path = "base/";
            fiscalDeviceConfig.APath = "a/";
            return port;
        }

        // The server as StartSever starts it.
        protected void StartServer()
        {
            Server = new WebServer(new DorleZo100WebServerMessage());
            Server.Initialize();
            Server.ServerDisplayMessageToScreen += (source, args) => { lock (ScreenMessages) ScreenMessages.Add(args.Message); };
            Server.Start();
        }

        protected static async Task<ClientWebSocket> Connect(int port, string origin = null)
        {
            var socket = new ClientWebSocket();
            if (origin != null)
                socket.Options.SetRequestHeader("Origin", origin);
            await socket.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/"), CancellationToken.None);
            return socket;
        }

        protected static Task Send(ClientWebSocket socket, string message) =>
            socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);

        // The next text message, or null when the server closes the session or nothing comes in time.
        protected static async Task<string> Receive(ClientWebSocket socket, int milliseconds = 5000)
        {
            var buffer = new byte[65536];
            try
            {
                // A new token source per call cancels the wait after the given time, and that
                // timeout is reported as null, the same as a close frame.
                var result = await socket.ReceiveAsync(buffer, new CancellationTokenSource(milliseconds).Token);
                return result.MessageType == WebSocketMessageType.Close ? null : Encoding.UTF8.GetString(buffer, 0, result.Count);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        protected bool ScreenShows(string fragment)
        {
            // Checks every 100 ms for about ten seconds, locking the list that the display handler
            // fills.
            for (var tries = 0; tries < 100; tries++, Thread.Sleep(100))
                lock (ScreenMessages)
                    if (ScreenMessages.Any(message => message.Contains(fragment)))
                        return true;
            return false;
        }

        protected static string Said(string key)
        {
            // Asserting non-empty text makes a missing dictionary key fail the test instead of
            // matching an empty message.
            var text = Dictionary.Get(key);
            Assert.NotEmpty(text);
            return text;
        }

        protected static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port, which is read back and released for
            // the caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
