// Stand-in for the btdb.io torrent API: answers GET /api/v1/torrent/{HASH}/info from the .torrent
// files in a folder, and serves those files as GET /{file}.torrent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using AnalysisBT;

namespace Btdb
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(string prefix, string folder)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() => { while (true) Answer(listener.GetContext(), folder); }) { IsBackground = true }.Start();
        }

        private static void Answer(HttpListenerContext context, string folder)
        {
            string path = context.Request.Url.AbsolutePath;
            string hash = Regex.Match(path, "^/api/v1/torrent/(\\w+)/info$").Groups[1].Value;
            string file = Path.Combine(folder, Path.GetFileName(path));
            byte[] body = path.EndsWith(".torrent") && File.Exists(file) ? File.ReadAllBytes(file) : null;
            List<string> found = new List<string>();
            foreach (string torrentFile in hash == "" ? new string[0] : Directory.GetFiles(folder, "*.torrent"))
            {
                BDict torrent = (BDict)BencodingUtils.DecodeFile(torrentFile);
                BDict info = (BDict)torrent["info"];
                if (BitConverter.ToString(BencodingUtils.CalculateTorrentInfoHash(info)).Replace("-", "") == hash)
                {
                    string name = Encoding.UTF8.GetString((byte[])info["name"]);
                    found.Add(string.Format("{{\"name\":{0},\"magnet\":\"magnet:?xt=urn:btih:{1}&name={2}&tr={3}\"}}", HttpUtility.JavaScriptStringEncode(name, true),
                        hash, HttpUtility.UrlEncode(name, Encoding.UTF8), Encoding.UTF8.GetString((byte[])torrent["announce"])));
                }
            }
            if (found.Count > 0)
            {
                body = Encoding.UTF8.GetBytes("[" + string.Join(",", found) + "]");
            }
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.OutputStream.Write(body ?? new byte[0]);
            context.Response.Close();
        }
    }
}
