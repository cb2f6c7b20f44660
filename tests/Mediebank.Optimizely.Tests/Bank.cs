using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using Mediebank.Optimizely.CMS;
using Mediebank.Optimizely.Core;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mediebank.Optimizely.Tests
{
    /// <summary>
    /// Answers as the image bank does, from three named files, and keeps the requests it got.
    /// </summary>
    public class Bank : HttpMessageHandler
    {
        public static readonly string[] Files = { "fjord.png", "fjell.png", "sol.jpg" };

        // On Mono, the first use of System.Web (HttpUtility too) swaps in the web configuration
        // system, which does not read this assembly's config file; every test class builds a Bank
        // first, so the section is read and cached here, whatever order the classes run in.
        static Bank() => _ = MediebankSection.Configuration;

        public List<Uri> Requests { get; } = new List<Uri>();
        public Func<HttpRequestMessage, HttpResponseMessage> Answer { get; set; } = AnswerFromFiles;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request.RequestUri);
            return Task.FromResult(Answer(request));
        }

        public static HttpResponseMessage Json(object body) =>
            new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(body)) };

        private static HttpResponseMessage AnswerFromFiles(HttpRequestMessage request)
        {
            var query = HttpUtility.ParseQueryString(request.RequestUri.Query);
            if (request.RequestUri.AbsolutePath.EndsWith("/download"))
            {
                var file = new HttpResponseMessage { Content = new ByteArrayContent(Encoding.UTF8.GetBytes(query["ids"])) };
                file.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = $"\"{query["ids"]}\"" };
                return file;
            }
            var matches = Files.Where(name => name.Contains(query["query"] ?? "")).ToList();
            return Json(new
            {
                NumResults = matches.Count,
                Data = matches.Skip(int.Parse(query["offset"])).Take(int.Parse(query["limit"]))
                    .Select(name => new { Id = name, Filename = name, Previews = new[] { new { Url = "/previews/" + name, Type = "thumbnail_big" } } })
            });
        }

        /// <summary>
        /// Joins the add-on as the site does: the real service and HTTP client over this bank, the
        /// options from the test config, and the asset folder it names in a CMS repository.
        /// </summary>
        public MediebankController CreateController(ContentRepository repository, MediebankOptions options, string blobFolder)
        {
            var httpClient = new HttpClient(this);
            MediebankInitialization.ConfigureHttpClient(httpClient, options);
            repository.Save(new ContentFolder { ContentLink = new ContentReference(options.DownloadToAssetFolderId) }, SaveAction.Publish, AccessLevel.NoAccess);
            return new MediebankController(new MediebankService(new MediebankHttpClient(httpClient)), new FileBlobFactory(blobFolder), repository, options);
        }
    }
}
