/*
 * Serves the editor page that lists image bank images and imports the ones an editor chooses.
 * Index fetches the current page through the service and flags entries already present in the
 * configured asset folder. The paging and import actions adjust or use the model, then redirect
 * back to Index with the model's values as route values. Importing saves the downloaded bytes as a
 * published MediebankImageData in that same folder.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using EPiServer;
using EPiServer.Core;
using EPiServer.Framework.Blobs;
using Mediebank.Optimizely.Core;

namespace Mediebank.Optimizely.CMS
{
    /// <summary>
    /// The attribute is on the class, so it covers every action.
    /// </summary>
    [Authorize(Roles = "WebEditors,WebAdmins")]
    public class MediebankController : Controller
    {

        private readonly IBlobFactory _blobFactory;
        private readonly MediebankOptions _configurationOptions;
        private readonly IContentRepository _contentRepository;
        private readonly IMediebankService _mediebankService;

        public MediebankController(IMediebankService mediebankService, IBlobFactory blobFactory, IContentRepository contentRepository, MediebankOptions configurationOptions)
        {
            _blobFactory = blobFactory;
            _contentRepository = contentRepository;
            _configurationOptions = configurationOptions;
            _mediebankService = mediebankService;
        }

        public async Task<ActionResult> AddImageToAssetFolder(MediebankViewModel model, string imageId)
        {
            // A failed or blank download redirects without creating any content.
            var downloadedImage = await _mediebankService.DownloadImageAsync(imageId);

            if (downloadedImage == null)
            {
                return RedirectToAction("Index", model);
            }

            CreateMediaFile(downloadedImage);
            return RedirectToAction("Index", model);
        }

        public async Task<ActionResult> Index(MediebankViewModel model = null, string searchText = null)
        {
            if (model == null)
            {
                model = new MediebankViewModel();
            }

            // A new search text replaces the stored one; otherwise the search carried in the model
            // survives the paging redirects.
            model.SearchText = searchText ?? model.SearchText;
            model.ImageList = _configurationOptions.ImageListPageSize > 0
                ? await _mediebankService.ListImagesAsync(model.CurrentPage, _configurationOptions.ImageListPageSize, model.SearchText)
                : new ImageList { Images = new ImageMetaData[0], TotalCount = 0 };

            // Runs after listing so that IsDownloaded reflects the current contents of the folder.
            MarkDownloadedImages(model.ImageList);

            return View("~/modules/_protected/Mediebank.Optimizely/Views/Index.cshtml", model);
        }

        public ActionResult NextPage(MediebankViewModel model)
        {

            // A missing ImageList gives a null count, which makes the comparison below false, so
            // the page stays unchanged.
            var totalCountOfImages = model?.ImageList?.TotalCount;

            if (totalCountOfImages > (model.CurrentPage + 1) * _configurationOptions.ImageListPageSize)
            {
                model.CurrentPage++;
            }

            return RedirectToAction("Index", model);
        }

        public ActionResult PreviousPage(MediebankViewModel model)
        {
            // Keeps the zero-based page from going below zero.
            if (model.CurrentPage > 0)
            {
                model.CurrentPage--;
            }

            return RedirectToAction("Index", model);
        }

        private void CreateMediaFile(Image image)
        {
            ContentFolder assetFolder = null;
            try
            {
                // The target folder comes from DownloadToAssetFolderId, and GetDefault creates an
                // unsaved item under it.
                assetFolder = _contentRepository.Get<ContentFolder>(new ContentReference(_configurationOptions.DownloadToAssetFolderId));
                var downloadedImage = _contentRepository.GetDefault<MediebankImageData>(assetFolder.ContentLink);
                downloadedImage.Name = image.FileName;
                downloadedImage.Id = image.Id;

                // The blob extension is taken from the file name; e.g. 'photo.jpg' gives '.jpg'.
                var blob = _blobFactory.CreateBlob(downloadedImage.BinaryDataContainer, new System.IO.FileInfo(image.FileName).Extension);

                using (var stream = blob.OpenWrite())
                {
                    var write = new System.IO.StreamWriter(stream);
                    // The bytes go straight to the underlying stream, and the writer is used only
                    // for Flush.
                    write.BaseStream.Write(image.Data, 0, image.Data.Length);
                    write.Flush();
                }

                downloadedImage.BinaryData = blob;

                // Published immediately; passing AccessLevel.NoAccess makes the save not require
                // any access rights from the current user.
                _contentRepository.Save(downloadedImage, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
            }
            catch (Exception)
            {
                // Rethrows the exception unchanged, keeping its stack trace.
                throw;
            }
        }

        private void MarkDownloadedImages(ImageList modelImageList)
        {
            // Loads the MediebankImageData children of the folder once, then matches each listed
            // image to them by bank Id. A failed listing, or one without images, has none to match.
            var assetFolder = _contentRepository.Get<ContentFolder>(new ContentReference(_configurationOptions.DownloadToAssetFolderId));
            var downloadedImages = _contentRepository.GetChildren<MediebankImageData>(assetFolder.ContentLink);
            foreach (var mediebankImage in modelImageList?.Images ?? new ImageMetaData[0])
            {
                mediebankImage.IsDownloaded = downloadedImages.Any(image => mediebankImage.Id == image.Id);
            }
        }
    }
}
