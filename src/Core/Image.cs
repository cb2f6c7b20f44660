/*
 * Data shapes shared by the service and the controller. ImageListResponse and its nested types
 * mirror the JSON list returned by the image bank API. The service maps that JSON into ImageList
 * and ImageMetaData for the view, and Image carries the bytes of one downloaded file.
 */
using System;

namespace Mediebank.Optimizely.Core
{
    public class Image
    {
        public string FileName { get; set; }
        public string Id { get; set; }
        public byte[] Data { get; set; }
    }
    public class ImageList
    {
        public int TotalCount { get; set; }
        public ImageMetaData[] Images { get; set; }
    }
    public class ImageMetaData
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public string PreviewUrl { get; set; }
        /// <summary>
        /// Set by the controller, not the API, when an asset with the same Id exists in the target
        /// folder.
        /// </summary>
        public bool IsDownloaded { get; set; }
    }
    public class ImageListResponse
    {
        /// <summary>
        /// Copied into ImageList.TotalCount, which paging treats as the total across all pages.
        /// </summary>
        public int NumResults { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; }
        public int Remaining { get; set; }
        public ImageListResponseData[] Data { get; set; }
    }
    public class ImageListResponseData
    {
        public string Id { get; set; }
        public string Filename { get; set; }
        public PreviewResponsDataPreview[] Previews { get; set; }

    }
    public class PreviewResponsDataPreview
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Compared against the PreviewSizes values to pick a preview URL.
        /// </summary>
        public string Type { get; set; }
    }
}
