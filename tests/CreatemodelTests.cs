using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Tests
{
    public class CreatemodelTests
    {
        static readonly string Name = "Ünïcode 名前";
        static readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        static readonly string Site;
        static readonly string Hash;

        static CreatemodelTests()
        {
            // Latin-1 keeps each byte: the UTF-8 name, binary pieces, a list and an integer.
            string name = Encoding.Latin1.GetString(Encoding.UTF8.GetBytes(Name));
            byte[] info = Encoding.Latin1.GetBytes(string.Format("d5:filesld6:lengthi5e4:pathl1:aeee4:name{0}:{1}6:pieces3:\0\u00ff\u0080e", name.Length, name));
            Hash = Convert.ToHexString(SHA1.HashData(info));
            File.WriteAllBytes(Path.Combine(Folder, "x.torrent"), [.. Encoding.Latin1.GetBytes("d8:announce33:https://www.tracker.test/announce4:info"), .. info, (byte)'e']);
            // Binding port 0 lets the system pick an unused port, which is released again for the
            // listener.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Site = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Btdb.Program.Start(Site + "/", Folder);
            Environment.SetEnvironmentVariable("BTDB_URL", Site);
            Run("magnet:?xt=urn:btih:0"); // warms up, for the one-second timeout
        }

        static List<KeyValuePair<string, string>> Run(string link)
        {
            List<KeyValuePair<string, string>> found = new List<KeyValuePair<string, string>>();
            Assert.Null(Createmodel.Createmodel.GetIDownloadModel(link, found.Add));
            return found;
        }

        [Theory]
        [InlineData("http://host/file.zip")]
        [InlineData("xl://thunderQUEvaHR0cDovL2hvc3QvZmlsZS56aXA=&x=1")] // "AA/http://host/file.zip"
        public void DirectAndXlLinksGiveModel(string link)
        {
            Assert.Equal("http://host/file.zip", Createmodel.Createmodel.GetIDownloadModel(link, null).Url);
        }

        [Theory]
        [InlineData("magnet:?xt=urn:btih:{0}&dn=x")]
        [InlineData("{1}/x.torrent")]
        [InlineData("{2}/x.torrent")]
        public void MagnetAndTorrentLinksAreLookedUp(string link)
        {
            string magnet = string.Format("magnet:?xt=urn:btih:{0}&dn={1}&tr=https://www.tracker.test/announce", Hash, System.Web.HttpUtility.UrlEncode(Name));
            // The hash is lowercased, while {1} and {2} turn the link into a local path and a
            // served URL for the same file.
            Assert.Equal([new KeyValuePair<string, string>(Name, magnet)], Run(string.Format(link, Hash.ToLower(), Folder, Site)));
        }

        [Fact]
        public void UnresolvableLinksGiveNothing()
        {
            string bad = Path.Combine(Directory.CreateTempSubdirectory().FullName, "bad.torrent");
            // A well-formed bencoded integer rather than a dictionary.
            File.WriteAllText(bad, "i42e");
            Assert.Empty(Run(bad));
            // A well-formed hash that no torrent in the folder matches.
            Assert.Empty(Run("magnet:?xt=urn:btih:" + new string('0', 40)));
            Assert.Empty(Run("magnet:?dn=x"));
        }
    }
}
