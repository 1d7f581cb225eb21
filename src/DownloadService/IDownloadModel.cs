/*
 * A download model exposes only a Url, which DownloadModel sets once in its constructor.
 */
namespace DownloadService
{
    public interface IDownloadModel
    {
        string Url { get; }
    }

    public class DownloadModel : IDownloadModel
    {
        public DownloadModel(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }
}
