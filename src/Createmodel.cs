/*
 * Resolves a download address into either a download model or a list of magnet links. Encoded
 * addresses with a twelve-character prefix are cut at the first '&', Base64-decoded and passed
 * back in recursively. Magnet and .torrent inputs go to GetBtihS, which derives an info hash,
 * queries a torrent-info web API through HttpGet and reports each name and magnet pair through the
 * caller's callback instead of returning it. Any other address goes to the one-argument
 * GetIDownloadModel overload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using DownloadService;
using AnalysisBT;
using System.Web;
using System.Runtime.CompilerServices;

namespace Createmodel
{
    public partial class Createmodel
    {
  /// <summary>
  /// For magnet and .torrent inputs this returns null, and results arrive only through _Action; any
  /// exception raised during the lookup is discarded.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
    public static IDownloadModel GetIDownloadModel(string url, Action<KeyValuePair<string, string>> _Action)
    {
        string lowerUrl = url.ToLower();

        // Length > 11 guarantees that the 12-character Substring cannot throw.
        if (lowerUrl.Length> 11 && lowerUrl.Substring(0, 12) == "xl://thunder")
        {
            var i = 0;
            var t = url;

            // Each pass cuts at the last '&' that lies past index 0, so "prefixAAA&x=1&y=2" ends
            // as "prefixAAA".
            while ((i = t.LastIndexOf('&')) > 0)
            {
                t = t.Substring(0, i);
            }
            // Decoding starts after the 12-character prefix; Encoding.Default varies by platform.
            byte[] data = Convert.FromBase64String(t.Substring(12));
            string decodedString = Encoding.Default.GetString(data).Replace("AA/", null);
            // The decoded text can itself be a magnet, a torrent or another encoded address.
            return GetIDownloadModel(decodedString, _Action);
        }
        else
        if (lowerUrl.Length > 7 && lowerUrl.Substring(0, 7) == "magnet:")
        {


            try
            {
                GetBtihS(url, _Action);
            }
            catch (Exception)
            {
            }
            return null;
        }
        else if(lowerUrl.Length>8&& lowerUrl.Substring(lowerUrl.Length-8,8)==".torrent")
        {

            try
            {
                GetBtihS(url, _Action);
            }
            catch (Exception)
            {
            }
            return null;
        }
        return GetIDownloadModel(url) ;
    }
  /// <summary>
  /// The hash comes from whichever source applies first: an existing local file, then a remote
  /// .torrent, then magnet text. An existing file ending in .torrent is therefore read locally, not
  /// downloaded.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
    public static void GetBtihS(string p, Action<KeyValuePair<string, string>> _Action)
    {
        {
            string infoHash = null;
            if (File.Exists(p))
            {
                BDict Dict = BencodingUtils.DecodeFile(p) as BDict;

                if (Dict != null)
                {
                    // The hash is taken over the "info" dictionary. Its bytes {0xAB,0xCD} become
                    // "AB-CD" and then "ABCD" once the dashes are removed.
                    infoHash = BitConverter.ToString(BencodingUtils.CalculateTorrentInfoHash((BDict)Dict["info"])).Replace("-", "");
                }
            }
            else if (p.Length > 8 && p.ToLower().Substring(p.Length - 8, 8) == ".torrent")
            {
                BDict Dict = BencodingUtils.HttpDecodeFile(p) as BDict;

                if (Dict != null)
                {
                    infoHash = BitConverter.ToString(BencodingUtils.CalculateTorrentInfoHash((BDict)Dict["info"])).Replace("-", "");
                }
            }
            else
            {
                string upperPath = p.ToUpper();

                if (upperPath.Length > 7 && upperPath.Substring(0, 7) == "MAGNET:")
                {
                    // The text is uppercased before matching, so lowercase links also match. For
                    // "MAGNET:?XT=URN:BTIH:ABC123&DN=X", group 1 is "ABC123".
                    var match = Regex.Match(upperPath, @"URN:BTIH:([^&/]+)");

                    if (match.Success)
                    {
                        infoHash = match.Groups[1].Value;
                    }
                }

            }

            if (infoHash != null)
            {

                // 构造请求URL
                string requestUrl = string.Format("{0}/api/v1/torrent/{1}/info", Environment.GetEnvironmentVariable("BTDB_URL") ?? "http://btdb.io", infoHash);

                string result = HttpGet(requestUrl);

                // Each match runs from "magnet":" up to, but not including, the next quote, so it
                // holds the key plus the magnet string.
                MatchCollection matches = Regex.Matches(result, @"""magnet"":[""].*?(?=(""))");

                for (int i = 0; i < matches.Count; i++)
                {
                    Match mt = matches[i];
                    string v = mt.Groups[0].Value;
                    if (!String.IsNullOrEmpty(v))
                    {
                        var m = Regex.Match(v, @"name=([^&]*)");
                        if (m.Success)
                        {
                            if (!string.IsNullOrEmpty(m.Groups[1].Value))
                            {
                                var name = System.Web.HttpUtility.UrlDecode(m.Groups[1].Value, Encoding.UTF8);
                                m = Regex.Match(v, @"(https://www.*)");
                                if (m.Success)
                                {
                                    // The name is URL-decoded for the key and re-encoded as dn in
                                    // the rebuilt link. Each qualifying entry triggers one
                                    // callback.
                                    if (_Action != null) _Action(new KeyValuePair<string, string>(name, string.Format("magnet:?xt=urn:btih:{0}&dn={1}&tr={2}", infoHash, System.Web.HttpUtility.UrlEncode(name, Encoding.UTF8), m.Groups[1].Value)));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
  /// <summary>
  /// Requests go out with no proxy and a one-second timeout, and the body is read as UTF-8. Any
  /// failure returns null, and the finally block releases the stream, the response and the request
  /// on both paths.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
    private static string HttpGet(string sUrl)
    {
        HttpWebRequest httpWebRequest = null;
        HttpWebResponse httpWebResponse = null;
        Stream responseStream = null;

        try
        {
            httpWebRequest = WebRequest.Create(sUrl) as HttpWebRequest;
            httpWebRequest.Proxy = null;
            httpWebRequest.Timeout = 1000;
            httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
            responseStream = httpWebResponse.GetResponseStream();
            using (StreamReader sr = new StreamReader(responseStream, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }

        }
        catch (Exception)
        {
        }
        finally
        {
            if (responseStream != null)
                responseStream.Close();
            if (httpWebResponse != null)
                httpWebResponse.Close();
            if (httpWebRequest != null)
                httpWebRequest.Abort();
        }
        return null;
    }
    }
}
