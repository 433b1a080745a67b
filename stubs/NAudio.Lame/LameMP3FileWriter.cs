// Stand-in for NAudio.Lame (not served): a Stream that takes 16-bit PCM or IEEE float samples and
// writes a real MP3 file through the system's LAME library (libmp3lame.so.0).
using System;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace NAudio.Lame
{
    public enum LAMEPreset
    {
        ABR_32 = 32,
        ABR_128 = 128
    }

    public class ID3TagData
    {
    }

    public class LameMP3FileWriter : Stream
    {
        private const string Lib = "libmp3lame.so.0";

        [DllImport(Lib)] private static extern IntPtr lame_init();
        [DllImport(Lib)] private static extern int lame_set_in_samplerate(IntPtr gfp, int rate);
        [DllImport(Lib)] private static extern int lame_set_num_channels(IntPtr gfp, int channels);
        [DllImport(Lib)] private static extern int lame_set_brate(IntPtr gfp, int kbps);
        [DllImport(Lib)] private static extern int lame_set_preset(IntPtr gfp, int preset);
        [DllImport(Lib)] private static extern int lame_init_params(IntPtr gfp);
        [DllImport(Lib)] private static extern int lame_encode_buffer(IntPtr gfp, short[] left, short[] right, int samples, byte[] mp3buf, int size);
        [DllImport(Lib)] private static extern int lame_encode_buffer_interleaved(IntPtr gfp, short[] pcm, int samples, byte[] mp3buf, int size);
        [DllImport(Lib)] private static extern int lame_encode_buffer_ieee_float(IntPtr gfp, float[] left, float[] right, int samples, byte[] mp3buf, int size);
        [DllImport(Lib)] private static extern int lame_encode_buffer_interleaved_ieee_float(IntPtr gfp, float[] pcm, int samples, byte[] mp3buf, int size);
        [DllImport(Lib)] private static extern int lame_encode_flush(IntPtr gfp, byte[] mp3buf, int size);
        [DllImport(Lib)] private static extern int lame_close(IntPtr gfp);

        private readonly WaveFormat format;
        private readonly FileStream output;
        private IntPtr gfp;
        private byte[] pending = new byte[0];

        /// <summary>
        /// id3 is ignored by both constructors, so no ID3 tag is written, while NAudio.Lame writes
        /// the tag data it is given.
        /// </summary>
        public LameMP3FileWriter(string outFileName, WaveFormat format, LAMEPreset quality, ID3TagData id3 = null)
            : this(outFileName, format, gfp => lame_set_preset(gfp, (int)quality))
        {
        }

        public LameMP3FileWriter(string outFileName, WaveFormat format, int bitRate, ID3TagData id3 = null)
            : this(outFileName, format, gfp => lame_set_brate(gfp, bitRate))
        {
        }

        private LameMP3FileWriter(string outFileName, WaveFormat format, Func<IntPtr, int> setQuality)
        {
            bool pcm16 = format.Encoding == WaveFormatEncoding.Pcm && format.BitsPerSample == 16;
            bool float32 = format.Encoding == WaveFormatEncoding.IeeeFloat && format.BitsPerSample == 32;
            if ((!pcm16 && !float32) || format.Channels < 1 || format.Channels > 2)
            {
                throw new ArgumentException("Only 16-bit PCM or 32-bit float, mono or stereo, can be encoded", "format");
            }
            this.format = format;
            gfp = lame_init();
            lame_set_in_samplerate(gfp, format.SampleRate);
            lame_set_num_channels(gfp, format.Channels);
            setQuality(gfp);
            if (lame_init_params(gfp) < 0)
            {
                lame_close(gfp);
                throw new ArgumentException("LAME does not accept this format", "format");
            }
            output = new FileStream(outFileName, FileMode.Create);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] data = new byte[pending.Length + count];
            Buffer.BlockCopy(pending, 0, data, 0, pending.Length);
            Buffer.BlockCopy(buffer, offset, data, pending.Length, count);
            int usable = data.Length - data.Length % format.BlockAlign;
            pending = new byte[data.Length - usable];
            Buffer.BlockCopy(data, usable, pending, 0, pending.Length);
            if (usable == 0)
            {
                return;
            }
            int samples = usable / format.BlockAlign;
            byte[] mp3 = new byte[samples * 5 / 4 + 7200];
            int written;
            if (format.Encoding == WaveFormatEncoding.Pcm)
            {
                short[] pcm = new short[usable / 2];
                Buffer.BlockCopy(data, 0, pcm, 0, usable);
                written = format.Channels == 1 ? lame_encode_buffer(gfp, pcm, pcm, samples, mp3, mp3.Length)
                    : lame_encode_buffer_interleaved(gfp, pcm, samples, mp3, mp3.Length);
            }
            else
            {
                float[] pcm = new float[usable / 4];
                Buffer.BlockCopy(data, 0, pcm, 0, usable);
                written = format.Channels == 1 ? lame_encode_buffer_ieee_float(gfp, pcm, pcm, samples, mp3, mp3.Length)
                    : lame_encode_buffer_interleaved_ieee_float(gfp, pcm, samples, mp3, mp3.Length);
            }
            if (written < 0)
            {
                throw new IOException("LAME encoding failed: " + written);
            }
            output.Write(mp3, 0, written);
        }

        protected override void Dispose(bool disposing)
        {
            if (gfp != IntPtr.Zero)
            {
                byte[] mp3 = new byte[7200];
                int written = lame_encode_flush(gfp, mp3, mp3.Length);
                if (written > 0)
                {
                    output.Write(mp3, 0, written);
                }
                lame_close(gfp);
                gfp = IntPtr.Zero;
                output.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return output.Length; } }
        public override long Position { get { return output.Position; } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
