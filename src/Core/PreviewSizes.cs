/*
 * Preview type names matched against the API's Type field, in the order of preference the service
 * uses.
 */
namespace Mediebank.Optimizely.Core
{
    internal static class PreviewSizes
    {
        public const string Thumbnail = "thumbnail_big";
        public const string Preview = "preview";
        public const string PreviewBig = "preview_big";
    }
}
