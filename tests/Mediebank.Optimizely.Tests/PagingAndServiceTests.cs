/*
 * Tests the controller's paging bounds, and how the service builds requests and handles answers,
 * against a Bank whose Answer each test may replace. The service's client has a base address, so
 * each request the Bank records shows the exact path and query sent. Controllers come from
 * Bank.CreateController with a fresh repository and a chosen page size.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Mvc;
using EPiServer;
using Mediebank.Optimizely.CMS;
using Mediebank.Optimizely.Core;
using Xunit;

namespace Mediebank.Optimizely.Tests
{
    public class PagingAndServiceTests
    {
        private readonly Bank _bank = new Bank();
        private readonly MediebankService _service;

        public PagingAndServiceTests()
        {
            _service = new MediebankService(new MediebankHttpClient(new HttpClient(_bank) { BaseAddress = new Uri("http://bank/") }));
        }

        private MediebankController CreateController(int pageSize = 2)
        {
            var options = new MediebankOptions { ImageListPageSize = pageSize };
            return _bank.CreateController(new ContentRepository(), options, System.IO.Path.GetTempPath());
        }

        [Fact]
        public void PagingStaysWithinTheFirstAndLastPage()
        {
            var controller = CreateController();
            int Page(ActionResult result) => (int)((RedirectToRouteResult)result).RouteValues["CurrentPage"];

            // Previous from page 0 stays 0. With size 2, both 3 and 4 images make two pages, so
            // next from page 1 stays 1. With no ImageList, next stays 0.
            Assert.Equal(0, Page(controller.PreviousPage(new MediebankViewModel())));
            Assert.Equal(1, Page(controller.NextPage(new MediebankViewModel { CurrentPage = 1, ImageList = new ImageList { TotalCount = 3 } })));
            Assert.Equal(1, Page(controller.NextPage(new MediebankViewModel { CurrentPage = 1, ImageList = new ImageList { TotalCount = 4 } })));
            Assert.Equal(0, Page(controller.NextPage(new MediebankViewModel())));
        }

        [Theory]
        [InlineData("preview_big preview thumbnail_big", "thumbnail_big")]
        [InlineData("preview_big preview", "preview")]
        [InlineData("preview_big", "preview_big")]
        [InlineData(null, null)]
        public async Task PreviewPrefersTheSmallest(string types, string expected)
        {
            // The answer lists one image whose previews use each type as their own URL, so
            // PreviewUrl names the type chosen. Null types send Previews as null.
            _bank.Answer = _ => Bank.Json(new
            {
                NumResults = 1,
                Data = new[] { new { Id = "1", Previews = types?.Split(' ').Select(type => new { Url = type, Type = type }) } }
            });

            Assert.Equal(expected, (await _service.ListImagesAsync(0, 1)).Images.Single().PreviewUrl);
        }

        [Theory]
        [InlineData(null, "/api/v1/apps/assets?offset=42&limit=21")]
        [InlineData("", "/api/v1/apps/assets?offset=42&limit=21&query=")]
        [InlineData("fjord & sol", "/api/v1/apps/assets?offset=42&limit=21&query=fjord+%26+sol")]
        public async Task ListingQueryCarriesOffsetLimitAndSearchText(string searchText, string expected)
        {
            // Page 2 at 21 per page gives offset 42. A null search leaves query out, an empty one
            // sends query=, and space and & are form-encoded as + and %26.
            await _service.ListImagesAsync(2, 21, searchText);

            Assert.Equal(expected, _bank.Requests.Single().PathAndQuery);
        }

        [Fact]
        public async Task FailedResponseGivesNull()
        {
            // An Unauthorized answer must give null from both service calls and leave the
            // controller's ImageList null.
            _bank.Answer = _ => new HttpResponseMessage(HttpStatusCode.Unauthorized);

            Assert.Null(await _service.ListImagesAsync(0, 2));
            Assert.Null(await _service.DownloadImageAsync("fjord.png"));
            Assert.Null(((MediebankViewModel)((ViewResult)await CreateController().Index()).Model).ImageList);
            // A success with one byte but no Content-Disposition header must still give no
            // download.
            _bank.Answer = _ => new HttpResponseMessage { Content = new ByteArrayContent(new byte[1]) };
            Assert.Null(await _service.DownloadImageAsync("fjord.png"));
        }

        [Fact]
        public async Task BlankImageIdOrNoPageSizeSendsNoRequest()
        {
            // A blank id, a negative limit and page size 0 must send no request. The listing still
            // gives an empty list, not null.
            Assert.Null(await _service.DownloadImageAsync(" "));
            Assert.Empty((await _service.ListImagesAsync(0, -1)).Images);
            var controller = CreateController(pageSize: 0);
            await controller.AddImageToAssetFolder(new MediebankViewModel(), "");
            var model = (MediebankViewModel)((ViewResult)await controller.Index()).Model;

            Assert.Empty(model.ImageList.Images);
            Assert.Empty(_bank.Requests);
        }
    }
}
