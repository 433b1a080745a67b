/*
 * Builds the 44-byte RIFF/WAVE header that goes before dataLength bytes of PCM samples, with
 * fields in little-endian order as BinaryWriter writes them.
 */
using System.IO;
using System.Text;

namespace elteNia.util
{
    class WaveHeaderUtil
    {
        /// <summary>
        /// 44 字节的 PCM wav 文件头
        /// </summary>
        public static byte[] getWaveFileHeader(int sampleRate, int channels, int bitsPerSample, int byteRate, int dataLength)
        {
            MemoryStream ms = new MemoryStream(44);
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts all bytes after this field: 36 header bytes plus the data, e.g.
            // 16000 data bytes give 16036.
            writer.Write(36 + dataLength);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)channels);
            writer.Write(sampleRate);
            writer.Write(byteRate);
            // Block align is bytes per frame, e.g. 2 channels of 16 bits give 4. byteRate is
            // written as passed, not derived.
            writer.Write((short)(channels * bitsPerSample / 8));
            writer.Write((short)bitsPerSample);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(dataLength);
            writer.Flush();
            return ms.ToArray();
        }
    }
}
