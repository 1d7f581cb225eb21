/*
 * For each command-line link, asks Createmodel for a download model, printing every reported key
 * and value tab-separated, and prints the model's Url when one comes back.
 */
using System;
using DownloadService;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            foreach (string link in args)
            {
                IDownloadModel model = Createmodel.Createmodel.GetIDownloadModel(link, pair => Console.WriteLine(string.Format("{0}\t{1}", pair.Key, pair.Value)));
                if (model != null)
                {
                    Console.WriteLine(model.Url);
                }
            }
        }
    }
}
