/*
 * The one-argument overload wraps the URL unchanged in a DownloadModel.
 */
using DownloadService;

namespace Createmodel
{
    public partial class Createmodel
    {
        public static IDownloadModel GetIDownloadModel(string url)
        {
            return new DownloadModel(url);
        }
    }
}
