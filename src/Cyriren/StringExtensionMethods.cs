/*
 * String helpers that round-trip text through Base64, either as plain UTF-8 bytes or
 * GZip-compressed first; each returns null for null input.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace Cyriren
{
    public static class StringExtensionMethods
    {
        public static string ToBase64String(this string source)
        {
            if (source is null)
            {
                return null;
            }

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(source));
        }
        
        public static string FromBase64ToString(this string source)
        {
            if (source is null)
            {
                return null;
            }

            // Malformed Base64 throws FormatException here; the decoded bytes are read as UTF-8.
            var bytes = Convert.FromBase64String(source);
            return Encoding.UTF8.GetString(bytes);
        }
        
        public static string ToGZipBase64String(this string source, CompressionLevel compressionLevel = CompressionLevel.Optimal)
        {
            if (source is null)
            {
                return null;
            }

            using var memoryStream = new MemoryStream();

            // leaveOpen is true, so disposing the GZip stream, which writes its final compressed
            // block, leaves memoryStream readable for ToArray below.
            using (var zipStream = new GZipStream(memoryStream, compressionLevel, true))
            using (var streamWriter = new StreamWriter(zipStream))
            {
                // StreamWriter encodes as UTF-8, matching the StreamReader that
                // FromGZipBase64StringToString uses to read it back.
                streamWriter.Write(source);
                streamWriter.Flush();
            }

            memoryStream.Position = 0;

            return Convert.ToBase64String(memoryStream.ToArray());
        }

        public static string FromGZipBase64StringToString(this string source)
        {
            if(source is null)
            {
                return null;
            }

            using var memoryStream = new MemoryStream(Convert.FromBase64String(source));
            // Input that is valid Base64 but not GZip data fails only when ReadToEnd reads through
            // this stream.
            using var zipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
            using var streamReader = new StreamReader(zipStream);
           
            return streamReader.ReadToEnd();
        }
    }
}
