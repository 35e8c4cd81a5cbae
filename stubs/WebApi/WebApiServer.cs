// Stand-in for the product's web service, which is not ours to run: an HttpListener on 127.0.0.1
// that answers the update check with the newest version found in its update folder, serves that
// file, keeps each bug report it receives in its report folder, and refuses every activation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace WebApi
{
    public sealed class WebApiServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string updateDir;
        readonly string reportDir;
        readonly Thread thread;

        public WebApiServer(int port, string updateDir, string reportDir)
        {
            this.updateDir = updateDir;
            this.reportDir = reportDir;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>Usage: WebApi port updateFolder reportFolder</summary>
        public static void Main(string[] args)
        {
            int port = 0;
            if (args.Length != 3 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: WebApi <port> <update folder> <report folder>");
                Environment.Exit(2);
            }
            using (new WebApiServer(port, args[1], args[2]))
            {
                Console.WriteLine($"Listening on http://127.0.0.1:{port}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Write(context.Response, 500, new Dictionary<string, string> { ["error"] = e.Message });
                }
            }
        }

        /// <summary>The newest update file: the one whose name holds the highest a.b.c version.</summary>
        (Version version, string file)? Newest()
        {
            return Directory.Exists(updateDir)
                ? Directory.GetFiles(updateDir)
                    .Select(f => (match: Regex.Match(Path.GetFileName(f), @"\d+\.\d+\.\d+"), file: f))
                    .Where(m => m.match.Success)
                    .Select(m => ((Version version, string file)?)(Version.Parse(m.match.Value), m.file))
                    .OrderByDescending(m => m.Value.version).FirstOrDefault()
                : null;
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var body = new StreamReader(request.InputStream).ReadToEnd();
            var fields = string.IsNullOrWhiteSpace(body) ? new Dictionary<string, string>() : JsonSerializer.Deserialize<Dictionary<string, string>>(body);
            switch (request.Url.AbsolutePath)
            {
                case "/api/latest":
                    var newest = Newest();
                    Write(context.Response, 200, newest == null
                        ? new Dictionary<string, string> { ["version"] = "" }
                        : new Dictionary<string, string>
                        {
                            ["version"] = newest.Value.version.ToString(),
                            ["file"] = Path.GetFileName(newest.Value.file),
                            ["size"] = new FileInfo(newest.Value.file).Length.ToString()
                        });
                    break;
                case "/api/download":
                    var file = Newest()?.file;
                    if (file == null)
                    {
                        Write(context.Response, 404, new Dictionary<string, string> { ["error"] = "No update." });
                        break;
                    }
                    var bytes = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                    break;
                case "/api/bugreport":
                    Directory.CreateDirectory(reportDir);
                    // Written aside and moved in, so a report in the folder is always whole.
                    var partial = Path.GetTempFileName();
                    File.WriteAllText(partial, fields.TryGetValue("report", out var report) ? report : "");
                    File.Move(partial, Path.Combine(reportDir, $"report-{DateTime.UtcNow:yyyyMMdd-HHmmss-fffffff}.txt"));
                    Write(context.Response, 200, new Dictionary<string, string>());
                    break;
                case "/api/activate":
                    Write(context.Response, 403, new Dictionary<string, string> { ["error"] = "The licence key was not accepted." });
                    break;
                default:
                    Write(context.Response, 404, new Dictionary<string, string> { ["error"] = "Unknown endpoint." });
                    break;
            }
        }

        static void Write(HttpListenerResponse response, int status, Dictionary<string, string> answer)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
