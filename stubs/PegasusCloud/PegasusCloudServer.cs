// Stand-in for the web application's own server (the page's Origin), which is not here: it listens on 127.0.0.1
// only and answers a55to_json.php from documents kept as files in a folder, one file a document, named
// <id>_<a55_nr01>.txt: its first line holds the 17 invoice fields separated by '|', the rest is the document's text.
// Run by hand: dotnet run --project stubs/PegasusCloud -- <port> <folder>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace PegasusCloud
{
    public class PegasusCloudServer : IDisposable
    {
        public const string DocumentPath = "/pegasus_cloud_app/ca_server01/a55to_json.php";
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        public PegasusCloudServer(int port, string folder)
        {
            _folder = folder;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            using (new PegasusCloudServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Answering http://127.0.0.1:" + args[0] + DocumentPath + " from " + args[1] + "; Enter stops.");
                Console.ReadLine();
            }
        }

        public void Dispose() => _listener.Close();

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                using (var response = context.Response)
                {
                    var found = context.Request.Url.AbsolutePath == DocumentPath;
                    response.StatusCode = found ? 200 : 404;
                    response.ContentType = "application/json";
                    var body = Encoding.UTF8.GetBytes(found ? Answer(context.Request.QueryString["id"], context.Request.QueryString["a55_nr01"]) : "{}");
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        private string Answer(string id, string number)
        {
            var file = Path.Combine(_folder, id + "_" + number + ".txt");
            if (!File.Exists(file))
                return JsonSerializer.Serialize(new { ok = false, msg = "Document " + id + "/" + number + " not found" });
            var bytes = File.ReadAllBytes(file);
            var lineEnd = Array.IndexOf(bytes, (byte)'\n');
            var fields = Encoding.UTF8.GetString(bytes, 0, lineEnd).TrimEnd('\r').Split('|');
            var document = Convert.ToBase64String(bytes.Skip(lineEnd + 1).ToArray());
            return JsonSerializer.Serialize(new { ok = true, document, _e_arr = fields });
        }
    }
}
