/*
 * Drives signing end to end: SaveSettings and StartServer bring up the WebSocket server,
 * PegasusCloudServer serves two documents from a folder, and a client sends sign requests and
 * checks the JSON answers. The client sends that server's address as Origin. The first Receive
 * after connecting takes the greeting before any request. The demo serial connects without Origin,
 * and the device folder must stay empty.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using PegasusCloud;
using Xunit;

namespace BrameVex.Tests
{
    // A web page signs documents over the WebSocket; its Origin is the web application's server stand-in.
    public class SignTests : JobTest
    {
        /// <summary>
        /// The 17 invoice fields, with {0} putting the document number in the sixth; the signature
        /// test expects them back joined by ';' with a trailing ';', after the device serial and a
        /// hyphen.
        /// </summary>
        private const string Fields = "094019245|123456789|C01|173|A|{0}|10.00|0|0|0|0|2.40|0|0|0|12.40|EUR";

        private PegasusCloudServer StartWebApplication(out string origin)
        {
            var port = FreePort();
            Directory.CreateDirectory(Folder + "cloud");
            // Writes 7_1.txt and 7_2.txt, so requests for id 7 with number 1 or 2 are found and
            // number 9 is answered as not found.
            foreach (var number in new[] { 1, 2 })
                File.WriteAllText(Folder + "cloud/7_" + number + ".txt", string.Format(Fields, number) + "\nΑΠΟΔΕΙΞΗ " + number + "\nΣΥΝΟΛΟ 12,40\n");
            origin = "http://127.0.0.1:" + port;
            return new PegasusCloudServer(port, Folder + "cloud");
        }

        private static string SignRequest(string id, int number) =>
            "{\"type\":\"sign\",\"id\":\"" + id + "\",\"documentType\":\"173\",\"documentCopy\":1,\"documentNr01\":" + number + "}";

        private async Task<JObject> SignOverThePage(string serial, string id, int number)
        {
            var port = SaveSettings(serial);
            StartServer();
            using var cloud = StartWebApplication(out var origin);
            // Only the demo serial connects without an Origin header; every other serial sends the
            // web application's address.
            using var page = await Connect(port, serial == "DEM00000001" ? null : origin);
            await Receive(page);
            await Send(page, SignRequest(id, number));
            var answer = await Receive(page);
            // Null when nothing arrived within Receive's default five seconds or the server closed
            // the session.
            return answer == null ? null : JObject.Parse(answer);
        }

        [Fact]
        public async Task Sign_AnswersEachDocumentWithTheSignatureOfTheDevice()
        {
            var port = SaveSettings();
            StartServer();
            using var cloud = StartWebApplication(out var origin);
            using var page = await Connect(port, origin);
            await Receive(page);
            var signatures = new List<string>();

            foreach (var number in new[] { 1, 2 })
            {
                await Send(page, SignRequest("7", number));
                var answer = JObject.Parse(await Receive(page));

                Assert.Equal(new[] { "sign", number.ToString(), "173", "1", "7" },
                    new[] { "type", "documentNr01", "documentType", "documentCopy", "id" }.Select(key => (string)answer[key]));
                var signature = Encoding.UTF8.GetString(Convert.FromBase64String((string)answer["document"]));
                // The last file in base/ by name order holds the signature the device made for
                // this document, which must open the answered text.
                var deviceSignature = File.ReadAllText(Directory.GetFiles(Folder + "device/base/").Order().Last()).Trim();
                Assert.Equal(deviceSignature + " DEV00000042-" + string.Format(Fields, number).Replace('|', ';') + ";", signature);
                signatures.Add(signature);
            }

            // The two documents must get different signatures, compared by the text before the
            // first space.
            Assert.NotEqual(signatures[0].Split(' ')[0], signatures[1].Split(' ')[0]);
            // the answer goes out before the action deletes its _a file
            Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(Folder + "device/a/").Length == 0, 5000));
        }

        [Fact]
        public async Task Sign_AnUnknownDocument_AnswersSignErrorWithTheServersMessage()
        {
            var answer = await SignOverThePage("DEV00000042", "7", 9);

            Assert.Equal("{\"type\":\"signError\",\"message\":\"Document 7/9 not found\",\"id\":\"7\"}", answer.ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public async Task Sign_AnEmptyId_StartsNoActionAndGetsNoAnswer()
        {
            Assert.Null(await SignOverThePage("DEV00000042", "", 1));

            Assert.True(ScreenShows(": Exception thrown: Resources.MalformattedServerAction"));
        }

        [Fact]
        public async Task Sign_TheDemoDevice_AnswersTheDemoSignatureWithoutServerOrDevice()
        {
            var answer = await SignOverThePage("DEM00000001", "7", 1);

            Assert.Equal("sign", (string)answer["type"]);
            Assert.Contains("DEM00000001", Encoding.UTF8.GetString(Convert.FromBase64String((string)answer["document"])));
            Assert.Empty(Directory.GetFiles(Folder + "device/base/"));
        }
    }
}
