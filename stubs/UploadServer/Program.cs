// Stand-in for the airline's server, which cannot be had here. It serves on 127.0.0.1:
//   POST .../fl_verification/fl_acars_upload.php?token=<token>: 401 when the token is missing
//     or not the pilot's, 400 when the body is not a flight log with a FlightNumber; else the
//     log is saved under uploads/ (named after the flight number and the time) and 200.
//   GET .../users/index.php?page=profile: the pilot's profile page, showing the ACARS token.
// Usage: mono UploadServer.exe <port> <token>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using AcarsControl;

namespace UploadServer
{
    internal static class Program
    {
        static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var token = args[1];

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Server stand-in on http://127.0.0.1:{port}/");

            while (true)
            {
                var ctx = listener.GetContext();
                var request = ctx.Request;
                var path = request.Url.AbsolutePath;

                if (request.HttpMethod == "POST" && path.EndsWith("/fl_verification/fl_acars_upload.php"))
                {
                    var status = Upload(request, token);
                    Respond(ctx, status, "text/plain", ((HttpStatusCode)status).ToString());
                }
                else if (request.HttpMethod == "GET" && path.EndsWith("/users/index.php") && request.QueryString["page"] == "profile")
                {
                    Respond(ctx, 200, "text/html",
                        $"<html><body><h1>Profil</h1><p>ACARS-Token: <b>{WebUtility.HtmlEncode(token)}</b></p></body></html>");
                }
                else
                {
                    Respond(ctx, 404, "text/plain", "NotFound");
                }

                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url.PathAndQuery} -> {ctx.Response.StatusCode}");
            }
        }

        private static int Upload(HttpListenerRequest request, string token)
        {
            if (request.QueryString["token"] != token)
            {
                return 401;
            }

            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            FlightLogSnapshot log;
            try
            {
                log = JsonSerializer.Deserialize<FlightLogSnapshot>(body);
            }
            catch (JsonException)
            {
                log = null;
            }

            if (log == null || string.IsNullOrWhiteSpace(log.FlightNumber))
            {
                return 400;
            }

            Directory.CreateDirectory("uploads");
            var name = string.Join("_", log.FlightNumber.Split(Path.GetInvalidFileNameChars()));
            File.WriteAllText(Path.Combine("uploads", $"{name}_{DateTime.Now:yyyyMMdd_HHmmss}.json"), body, Encoding.UTF8);
            return 200;
        }

        private static void Respond(HttpListenerContext ctx, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType + "; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
