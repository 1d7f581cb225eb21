/*
 * Reads bencoded bytes from a local file or an HTTP URL and turns them into longs, byte arrays,
 * lists and BDict dictionaries, and re-encodes an info dictionary to take its SHA-1 hash. Decode
 * walks the bytes recursively with one shared position that each call advances past the value it
 * read. Encode writes dictionaries in BDict's ordinal key order, which is byte order, so a file
 * with sorted keys re-encodes to the same bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace AnalysisBT
{
    // Bencoding: integers are long, byte strings byte[], lists List<object>, dictionaries BDict.
    public static class BencodingUtils
    {
        public static object DecodeFile(string path)
        {
            int position = 0;
            return Decode(File.ReadAllBytes(path), ref position);
        }

        public static object HttpDecodeFile(string url)
        {
            int position = 0;
            // Blocks until the download finishes; a failed request surfaces as an
            // AggregateException from Result.
            return Decode(new HttpClient().GetByteArrayAsync(url).Result, ref position);
        }

        public static byte[] CalculateTorrentInfoHash(BDict info)
        {
            MemoryStream stream = new MemoryStream();
            Encode(info, stream);
            // The hash covers the re-encoded bytes, so it equals the torrent's info hash only when
            // encoding reproduces the info bytes as they were in the file.
            return SHA1.HashData(stream.ToArray());
        }

        private static object Decode(byte[] data, ref int position)
        {
            // The first byte picks the kind; anything other than i, l or d is read as a
            // length-prefixed byte string.
            byte type = data[position];
            if (type == 'i')
            {
                int end = Array.IndexOf(data, (byte)'e', position);
                // For "i42e" at position 0, end is 3, the digits between are "42", and position
                // moves to 4.
                long value = long.Parse(Encoding.ASCII.GetString(data, position + 1, end - position - 1));
                position = end + 1;
                return value;
            }
            if (type == 'l' || type == 'd')
            {
                List<object> list = new List<object>();
                // Each item decoded leaves position on the byte after it, so the loop stops at the
                // closing e, which the next step skips.
                for (position++; data[position] != 'e';)
                {
                    list.Add(Decode(data, ref position));
                }
                position++;
                if (type == 'l')
                {
                    return list;
                }
                // A dictionary is decoded as a flat list and then paired: even entries are keys
                // and must be byte strings, odd entries are their values, and a repeated key keeps
                // its last value.
                BDict dict = new BDict();
                for (int i = 0; i < list.Count; i += 2)
                {
                    dict[Encoding.Latin1.GetString((byte[])list[i])] = list[i + 1];
                }
                return dict;
            }
            int colon = Array.IndexOf(data, (byte)':', position);
            // For "4:spam" at 0, colon is 1, position becomes 1 + 1 + 4 = 6, and bytes 2 to 5 are
            // returned.
            position = colon + 1 + int.Parse(Encoding.ASCII.GetString(data, position, colon - position));
            return data[(colon + 1)..position];
        }

        private static void Encode(object value, MemoryStream stream)
        {
            if (value is long)
            {
                Write(stream, string.Format("i{0}e", value));
            }
            else if (value is byte[])
            {
                Write(stream, string.Format("{0}:", ((byte[])value).Length));
                stream.Write((byte[])value);
            }
            else if (value is BDict)
            {
                Write(stream, "d");
                foreach (KeyValuePair<string, object> pair in (BDict)value)
                {
                    // Latin-1 turns each char back into one byte, restoring the raw key bytes.
                    Encode(Encoding.Latin1.GetBytes(pair.Key), stream);
                    Encode(pair.Value, stream);
                }
                Write(stream, "e");
            }
            else
            {
                Write(stream, "l");
                foreach (object item in (List<object>)value)
                {
                    Encode(item, stream);
                }
                Write(stream, "e");
            }
        }

        private static void Write(MemoryStream stream, string text)
        {
            stream.Write(Encoding.ASCII.GetBytes(text));
        }
    }
}
