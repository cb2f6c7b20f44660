/*
 * Contract for listing pages of bank images and downloading one image; the controller depends only
 * on this interface.
 */
using System.Threading.Tasks;

namespace Mediebank.Optimizely.Core
{
    public interface IMediebankService
    {
        Task<Image> DownloadImageAsync(string imageId);
        Task<ImageList> ListImagesAsync(int pageNumber, int pageSize, string searchText = null);
    }
}
