/*
 * Builds query URLs for the image bank API, sends them through IMediebankHttpClient and turns the
 * responses into the core models. Listing converts a page number into an offset, deserializes the
 * JSON and picks one preview URL per image. Downloading returns the raw bytes together with the
 * file name taken from the response headers. Both calls return null when the response status is
 * not successful, and a download also when its headers name no file.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Mediebank.Optimizely.Core
{
    public class MediebankService : IMediebankService
    {
        private readonly IMediebankHttpClient _apiClient;

        public MediebankService(IMediebankHttpClient apiClient)
        {
            _apiClient = apiClient;
        }

        public async Task<Image> DownloadImageAsync(string imageId)
        {
            // A blank id returns null without sending a request, and the controller treats null as
            // nothing to import.
            if (string.IsNullOrWhiteSpace(imageId))
            {
                return null;
            }

            var queryString = new NameValueCollection
            {
                { "ids", imageId }
            };

            // E.g. id 'abc' gives 'api/v1/apps/assets/download?ids=abc', which resolves against
            // the client's base address.
            var requestUrl = $"api/v1/apps/assets/download{queryString.ToQueryString()}";
            var response = await _apiClient.GetAsync(requestUrl);
            if (!response.IsSuccessStatusCode || response.Content.Headers.ContentDisposition?.FileName == null)
            {
                return null;
            }
            
            var byteArray = await response.Content.ReadAsByteArrayAsync();
            // The file name comes from the Content-Disposition header, without the quotes around it;
            // it later becomes the asset name and the source of the blob extension.
            return new Image
            {
                Data = byteArray,
                Id = imageId,
                FileName = response.Content.Headers.ContentDisposition.FileName.Trim('"')
            };
        }

        public async Task<ImageList> ListImagesAsync(int pageNumber, int pageSize, string searchText = null)
        {
            // A non-positive page size short-circuits to an empty list, and no request is sent.
            if (pageSize <= 0)
            {
                return new ImageList { Images = new ImageMetaData[0], TotalCount = 0 };
            }
            // Page numbers are zero-based: page 2 with a page size of 21 gives offset 42 and limit
            // 21.
            var queryString = new NameValueCollection
            {
                { "offset", (pageSize * pageNumber).ToString() },
                { "limit", pageSize.ToString() }
            };

            // Null means no filter, while an empty string is still sent as 'query='.
            if (searchText != null)
            {
                queryString.Add("query", searchText);
            }

            var requestUrl = $"api/v1/apps/assets{queryString.ToQueryString()}";
            var response = await _apiClient.GetAsync(requestUrl);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            var content = await response.Content.ReadAsStringAsync();
            var json = JsonConvert.DeserializeObject<ImageListResponse>(content);
            
            // Images is null when the body or its data array is missing, and TotalCount then falls
            // back to 0.
            return new ImageList
            {
                Images = json?.Data?.Select(data => new ImageMetaData
                {
                    Id = data.Id,
                    FileName = data.Filename,
                    PreviewUrl = FindSmallestPreviewUrl(data.Previews)
                }).ToArray(),
                TotalCount = json?.NumResults ?? 0
            };
        }

        /// <summary>
        /// Tries thumbnail_big first, then preview, then preview_big, and returns null when none
        /// match or the previews array is null.
        /// </summary>
        private string FindSmallestPreviewUrl(PreviewResponsDataPreview[] dataPreviews)
        {
            return dataPreviews?.FirstOrDefault(p => p.Type == PreviewSizes.Thumbnail)?.Url
                   ?? dataPreviews?.FirstOrDefault(p => p.Type == PreviewSizes.Preview)?.Url
                   ?? dataPreviews?.FirstOrDefault(p => p.Type == PreviewSizes.PreviewBig)?.Url;
        }
    }

    internal static class NameValueCollectionExtenions
    {
        /// <summary>
        /// Keys and values are URL-encoded, and a repeated key yields one pair per value; e.g.
        /// offset 0 and limit 21 give '?offset=0&amp;limit=21'.
        /// </summary>
        public static string ToQueryString(this NameValueCollection nvc)
        {
            if (nvc.Count == 0)
            {
                return string.Empty;
            }

            var parameters = nvc.AllKeys
                .Select(key => nvc.GetValues(key)
                    ?.Select(value => new { key, value }))
                .Where(value => value != null)
                .SelectMany(x => x)
                .Select(x => $"{System.Web.HttpUtility.UrlEncode(x.key)}={System.Web.HttpUtility.UrlEncode(x.value)}")
                .ToArray();
            return $"?{string.Join("&", parameters)}";
        }
    }
}
