/*
 * Stand-in for the image bank's HTTP API: serves the image files of a folder on 127.0.0.1, each
 * file's name being its id. Usage: MediebankApi.exe PORT FOLDER SECRET. The api/ paths answer 401
 * unless the X-API-Secret header equals SECRET; previews/ serves the files to the browser.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace MediebankApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                var response = context.Response;
                var names = Directory.GetFiles(args[1]).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToList();
                var path = request.Url.AbsolutePath.TrimEnd('/');
                var fileName = path.StartsWith("/previews/") ? WebUtility.UrlDecode(path.Substring(10)) : request.QueryString["ids"];
                var body = new byte[0];
                if (path.StartsWith("/previews/") && names.Contains(fileName))
                {
                    body = File.ReadAllBytes(Path.Combine(args[1], fileName));
                }
                else if (!path.StartsWith("/api/"))
                {
                    response.StatusCode = 404;
                }
                else if (request.Headers["X-API-Secret"] != args[2])
                {
                    response.StatusCode = 401;
                }
                else if (path == "/api/v1/apps/assets")
                {
                    var query = request.QueryString["query"] ?? string.Empty;
                    var matches = names.Where(name => name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                    var offset = int.Parse(request.QueryString["offset"] ?? "0");
                    var limit = int.Parse(request.QueryString["limit"] ?? "21");
                    var data = matches.Skip(offset).Take(limit).Select(name => new
                    {
                        Id = name,
                        Filename = name,
                        Previews = new[] { new { Width = 0, Height = 0, Url = $"http://127.0.0.1:{args[0]}/previews/{Uri.EscapeDataString(name)}", Type = "thumbnail_big" } }
                    }).ToList();
                    response.ContentType = "application/json";
                    body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
                    {
                        NumResults = matches.Count,
                        Offset = offset,
                        Limit = limit,
                        Remaining = Math.Max(0, matches.Count - offset - data.Count),
                        Data = data
                    }));
                }
                else if (path == "/api/v1/apps/assets/download" && names.Contains(fileName))
                {
                    response.AddHeader("Content-Disposition", $"attachment; filename=\"{fileName}\"");
                    body = File.ReadAllBytes(Path.Combine(args[1], fileName));
                }
                else
                {
                    response.StatusCode = 404;
                }
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
        }
    }
}
