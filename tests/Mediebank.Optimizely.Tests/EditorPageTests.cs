/*
 * Tests the add-on as the CMS would host it. A lazily started stub engine checks the start-up's
 * services, route, menu and settings, while each test's own Bank and repository drive the
 * controller through browsing, search, paging and import. Values come from the test config section
 * that SettingsComeFromTheSection pins: page size 2 and asset folder 7, so the three Bank files
 * fill two pages. xUnit builds a new instance for each test, so the Bank's recorded requests and
 * the repository's content start empty every time, while the engine, the blob folder and MVC's
 * resolver are shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer;
using EPiServer.Framework.Initialization;
using Mediebank.Optimizely.CMS;
using Mediebank.Optimizely.Core;
using Xunit;

namespace Mediebank.Optimizely.Tests
{
    public class EditorPageTests
    {
        /// <summary>
        /// A new GUID names one temporary folder per run, so blobs written by the engine and by
        /// every controller don't mix with files from earlier runs.
        /// </summary>
        private static readonly string BlobFolder = Path.Combine(Path.GetTempPath(), "mediebank-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Static and lazy so that Start, which also sets MVC's dependency resolver for the whole
        /// process, runs at most once and only when a test reads Value. Only the add-on's assembly
        /// is scanned.
        /// </summary>
        private static readonly Lazy<InitializationEngine> Engine = new Lazy<InitializationEngine>(() =>
        {
            var engine = new InitializationEngine();
            engine.Start(new[] { typeof(MediebankInitialization).Assembly }, BlobFolder);
            return engine;
        });

        private readonly Bank _bank = new Bank();
        private readonly ContentRepository _repository = new ContentRepository();
        private readonly MediebankController _controller;

        public EditorPageTests()
        {
            // Bank.CreateController also saves a folder with the configured ID 7, the parent that
            // the flagging and import tests use.
            _controller = _bank.CreateController(_repository, new MediebankOptions(), BlobFolder);
        }

        private async Task<MediebankViewModel> IndexAsync(MediebankViewModel model = null, string searchText = null) =>
            (MediebankViewModel)((ViewResult)await _controller.Index(model, searchText)).Model;

        [Fact]
        public void StartUpRegistersTheServicesAndMapsTheRoute()
        {
            var services = Engine.Value.Services;
            Assert.IsType<MediebankService>(services.GetService(typeof(IMediebankService)));
            Assert.IsType<MediebankController>(DependencyResolver.Current.GetService(typeof(MediebankController)));
            var route = (Route)RouteTable.Routes["Mediebank.Optimizely"];
            Assert.Equal("episerver/Mediebank.Optimizely/{action}", route.Url);
            Assert.Equal("Mediebank", route.Defaults["controller"]);

            var httpClient = new HttpClient();
            MediebankInitialization.ConfigureHttpClient(httpClient, (MediebankOptions)services.GetService(typeof(MediebankOptions)));
            // The header and base address must match the config values that
            // SettingsComeFromTheSection checks.
            Assert.Equal("0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c4d", httpClient.DefaultRequestHeaders.GetValues("X-API-Secret").Single());
            Assert.Equal(new Uri("http://127.0.0.1:8091/"), httpClient.BaseAddress);
        }

        [Fact]
        public void MenuLinksToTheMappedRoute()
        {
            var item = Assert.Single(Engine.Value.MenuItems);
            Assert.Equal("Mediebank", item.Text);
            var route = (Route)RouteTable.Routes["Mediebank.Optimizely"];
            // With the route URL episerver/Mediebank.Optimizely/{action}, the menu URL must be
            // /episerver/Mediebank.Optimizely.
            Assert.Equal("/" + route.Url.Replace("/{action}", ""), item.Url);
        }

        [Fact]
        public async Task BrowseListsTheFirstPageAndFlagsImportedImages()
        {
            // Saved without a ContentLink, it gets ID 2 (the folder 7 is the one entry before it)
            // under folder 7, so the listing should mark fjell.png as imported.
            var imported = new MediebankImageData { Id = "fjell.png", ParentLink = new EPiServer.Core.ContentReference(7) };
            _repository.Save(imported, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);

            var model = await IndexAsync();

            // Page size 2 gives the first two of fjord.png, fjell.png and sol.jpg, while
            // TotalCount still counts all three.
            Assert.Equal(new[] { "fjord.png", "fjell.png" }, model.ImageList.Images.Select(image => image.FileName));
            Assert.Equal("/previews/fjord.png", model.ImageList.Images[0].PreviewUrl);
            Assert.Equal(new[] { false, true }, model.ImageList.Images.Select(image => image.IsDownloaded));
            Assert.Equal(3, model.ImageList.TotalCount);
            Assert.Equal("WebEditors,WebAdmins", typeof(MediebankController).GetCustomAttribute<AuthorizeAttribute>().Roles);
        }

        [Fact]
        public async Task SearchNarrowsTheListAndIsKeptThroughPaging()
        {
            // Only sol.jpg contains "sol", so one image is listed. The search must then survive
            // NextPage's redirect and a model posted back with it.
            var model = await IndexAsync(searchText: "sol");

            Assert.Equal("sol.jpg", Assert.Single(model.ImageList.Images).FileName);
            Assert.Equal("sol", ((RedirectToRouteResult)_controller.NextPage(model)).RouteValues["SearchText"]);
            Assert.Equal("sol", (await IndexAsync(new MediebankViewModel { SearchText = "sol" })).SearchText);
        }

        [Fact]
        public async Task NextAndPreviousMoveBetweenPages()
        {
            var first = await IndexAsync();

            // With 3 images at 2 per page there are two pages, so next from page 0 goes to 1. Page
            // 1 starts at offset 2 and holds only sol.jpg.
            var next = (RedirectToRouteResult)_controller.NextPage(first);
            Assert.Equal(1, next.RouteValues["CurrentPage"]);
            var second = await IndexAsync(new MediebankViewModel { CurrentPage = 1 });
            Assert.Equal("sol.jpg", Assert.Single(second.ImageList.Images).FileName);
            Assert.Equal(0, ((RedirectToRouteResult)_controller.PreviousPage(second)).RouteValues["CurrentPage"]);
        }

        [Fact]
        public async Task ImportSavesThePublishedImageAndItsBytesInTheAssetFolder()
        {
            // "fj" matches fjord.png and fjell.png, and the redirect must keep that search.
            var result = (RedirectToRouteResult)await _controller.AddImageToAssetFolder(new MediebankViewModel { SearchText = "fj" }, "fjord.png");

            Assert.Equal("fj", result.RouteValues["SearchText"]);
            var image = Assert.Single(_repository.GetChildren<MediebankImageData>(new EPiServer.Core.ContentReference(7)));
            Assert.Equal("fjord.png", image.Name);
            Assert.Equal("fjord.png", image.Id);
            Assert.NotNull(image.ContentLink);
            Assert.Equal(".png", Path.GetExtension(image.BinaryData.FilePath));
            // The Bank's download body is the id's UTF-8 bytes, so the blob file must hold exactly
            // those.
            Assert.Equal(Encoding.UTF8.GetBytes("fjord.png"), File.ReadAllBytes(image.BinaryData.FilePath));
            // fjord.png is first on page 0, so the new child of folder 7 must now flag it as
            // imported.
            Assert.True((await IndexAsync()).ImageList.Images[0].IsDownloaded);
        }

        [Fact]
        public void SettingsComeFromTheSection()
        {
            // A bare MediebankOptions reads the test config section, which the Bank's static
            // constructor has already loaded when the _bank field was built.
            var options = new MediebankOptions();

            Assert.Equal("0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c4d", options.ClientSecretValue);
            Assert.Equal(7, options.DownloadToAssetFolderId);
            Assert.Equal(2, options.ImageListPageSize);
            Assert.Equal("http://127.0.0.1:8091/", options.BaseAddress);
        }
    }
}
