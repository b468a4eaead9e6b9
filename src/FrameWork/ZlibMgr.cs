/*
 * Compresses or inflates whole byte arrays in memory with zlib. GetResult picks the direction, and
 * Compress and Decompress each wrap a MemoryStream in a ZOutputStream. Process then pushes all the
 * input through, flushes and closes the stream before the buffered result is copied out.
 */
using UnityEngine;
using System;
using System.IO;

namespace FrameWork
{
    public static class ZlibMgr
    {
        static public byte[] GetResult(byte[] Input, bool compress)
        {
            if (!compress)
            {
                return Decompress(Input);
            }
            // Compression always uses level 9 and flush mode 0; the decompressing path takes no
            // level.
            return Compress(Input, 9, 0);
        }

        static public byte[] Compress(byte[] Input, int Compression, int Flush)
        {
            byte[] Output = null;

            using(MemoryStream mStream = new MemoryStream())
            {
                using (ZOutputStream zOutput = new ZOutputStream(mStream, Compression))
                {
                    zOutput.FlushMode = Flush;
                    Process(zOutput, Input);
                    // This is read after Process has flushed and closed the zlib stream;
                    // MemoryStream.ToArray still returns the data even once the memory stream is
                    // closed.
                    Output = mStream.ToArray();
                }
                mStream.Close();
            }
           
            return Output;
        }

        static public byte[] Decompress(byte[] Input)
        {
            byte[] Output = null;
            using (MemoryStream mStream = new MemoryStream())
            {
                using (ZOutputStream zOutput = new ZOutputStream(mStream, true))
                {
                   Process(zOutput, Input);
                   Output = mStream.ToArray();
                }
                mStream.Close();
            }

            return Output;
        }
        /// <summary>
        /// Any exception is logged and then rethrown to the caller.
        /// </summary>
        static void Process(ZOutputStream ZStream, byte[] Input)
        {
            try
            {
                // A null Input throws here on Input.Length, so it is logged and rethrown like any
                // stream error.
                ZStream.Write(Input, 0, Input.Length);
                ZStream.Flush();
                ZStream.Close();
            }
            catch (Exception e)
            {
                GeneralLog.LogError("Zlib - Process Error : " + e.ToString());
                throw;
            }
        }
    }
}
