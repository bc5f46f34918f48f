/*
 * Round-trips byte arrays through GZip and Base64: EncodeBase64 compresses and then encodes to
 * text, and DecodeBase64 undoes the two steps in reverse order.
 */
using UnityEngine;
using System.IO;
using System.IO.Compression;
using System;

namespace MeldaVik.Utility
{
    /// <summary>
    /// Encoding and Decoding
    /// </summary>
    public static class CodingHelper
    {
        public static string EncodeBase64(byte[] bytes)
        {
            return Convert.ToBase64String(GZipCompress(bytes));
        }

        public static byte[] DecodeBase64(string data)
        {
            byte[] bytes = Convert.FromBase64String(data);
            return GZipDecompress(bytes);
        }

        public static byte[] GZipCompress(byte[] bytes)
        {
            MemoryStream ms = new MemoryStream();
            // leaveOpen keeps ms usable after Close, which must come before ToArray so the
            // compressed tail is flushed.
            GZipStream stream = new GZipStream(ms, CompressionMode.Compress, true);
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();
            return ms.ToArray();
        }

        public static byte[] GZipDecompress(byte[] zippedData)
        {
            MemoryStream ms = new MemoryStream(zippedData);
            GZipStream compressedzipStream = new GZipStream(ms, CompressionMode.Decompress);
            MemoryStream outBuffer = new MemoryStream();
            byte[] block = new byte[1024];
            // Reads in 1024-byte blocks until Read returns 0, so output of any size is collected.
            while (true)
            {
                int bytesRead = compressedzipStream.Read(block, 0, block.Length);
                if (bytesRead <= 0)
                    break;
                else
                    outBuffer.Write(block, 0, bytesRead);
            }
            compressedzipStream.Close();
            return outBuffer.ToArray();
        }
    }
}
