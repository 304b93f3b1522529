// Stand-in for the tournament web site, which can't be had here. A small local server that
// answers the three requests the App makes (LoginViewModel, TournamentUpdateFormViewModel,
// ExportViewModel): POST /token, GET /api/v1/account/import/{id}, POST /api/v1/account/export.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TournamentAssistant.WebApi
{
    public static class Program
    {
        private const string ImportPath = "/api/v1/account/import/";
        private const string ExportPath = "/api/v1/account/export";

        private static string _userName;
        private static string _password;
        private static string _tournamentsFolder;
        private static string _resultsFolder;

        public static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            var port = int.Parse(settings["port"]);
            _userName = settings["userName"];
            _password = settings["password"];

            var dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["dataFolder"]);
            _tournamentsFolder = Path.Combine(dataFolder, "tournaments");
            _resultsFolder = Path.Combine(dataFolder, "results");
            Directory.CreateDirectory(_tournamentsFolder);
            Directory.CreateDirectory(_resultsFolder);

            var prefix = $"http://127.0.0.1:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine($"Listening on {prefix}, data in {dataFolder}. Press Ctrl+C to stop.");

            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Answer(context.Response, 500, JsonConvert.SerializeObject(new { message = e.Message }));
                }
            }
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            Console.WriteLine($"{request.HttpMethod} {path}");

            if (request.HttpMethod == "POST" && path == "/token")
            {
                Token(ReadBody(request), response);
            }
            else if (request.HttpMethod == "GET" && path.StartsWith(ImportPath))
            {
                Import(path.Substring(ImportPath.Length), response);
            }
            else if (request.HttpMethod == "POST" && path == ExportPath)
            {
                Export(ReadBody(request), response);
            }
            else
            {
                Answer(response, 404, JsonConvert.SerializeObject(new { message = "Not found" }));
            }
        }

        /// <summary>
        /// Form-encoded password grant: grant_type=password&amp;username=..&amp;password=..
        /// Answers an OAuth token reply, or 400 with an OAuth error.
        /// </summary>
        private static void Token(byte[] body, HttpListenerResponse response)
        {
            string grantType = null, userName = null, password = null;
            foreach (var pair in Encoding.UTF8.GetString(body).Split('&'))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                var value = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : string.Empty;
                switch (WebUtility.UrlDecode(parts[0]))
                {
                    case "grant_type": grantType = value; break;
                    case "username": userName = value; break;
                    case "password": password = value; break;
                }
            }

            if (grantType != "password")
            {
                Answer(response, 400, JsonConvert.SerializeObject(new { error = "unsupported_grant_type" }));
                return;
            }
            if (userName != _userName || password != _password)
            {
                Answer(response, 400, JsonConvert.SerializeObject(new
                {
                    error = "invalid_grant",
                    error_description = "The user name or password is incorrect."
                }));
                return;
            }

            Answer(response, 200, JsonConvert.SerializeObject(new
            {
                access_token = Guid.NewGuid().ToString("N"),
                token_type = "bearer",
                expires_in = 86400,
                userName
            }));
        }

        /// <summary>
        /// Answers the stored tournament JSON for the id as is, 404 when there is none.
        /// </summary>
        private static void Import(string id, HttpListenerResponse response)
        {
            var file = Guid.TryParse(id, out var tournamentId)
                ? Path.Combine(_tournamentsFolder, tournamentId + ".json")
                : null;
            if (file == null || !File.Exists(file))
            {
                Answer(response, 404, JsonConvert.SerializeObject(new { message = "Tournament not found" }));
                return;
            }
            Answer(response, 200, File.ReadAllBytes(file));
        }

        /// <summary>
        /// Stores the posted TournamentResultModel JSON under its TournamentId and answers true.
        /// </summary>
        private static void Export(byte[] body, HttpListenerResponse response)
        {
            var json = JObject.Parse(Encoding.UTF8.GetString(body));
            if (!Guid.TryParse((string)json["TournamentId"], out var tournamentId))
            {
                Answer(response, 400, JsonConvert.SerializeObject(new { message = "TournamentId is missing" }));
                return;
            }
            File.WriteAllBytes(Path.Combine(_resultsFolder, tournamentId + ".json"), body);
            Answer(response, 200, "true");
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static void Answer(HttpListenerResponse response, int status, string json)
        {
            Answer(response, status, Encoding.UTF8.GetBytes(json));
        }

        private static void Answer(HttpListenerResponse response, int status, byte[] json)
        {
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = json.Length;
            response.OutputStream.Write(json, 0, json.Length);
            response.Close();
        }
    }
}
