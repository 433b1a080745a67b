using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace elteNia.util
{
    class AudioUtil
    {
        /// <summary>
        /// 合并MP3
        /// </summary>
        /// <param name="inputFiles">输入文件集</param>
        /// <param name="outputfullName">合并后输出的路径</param>
        public static void CombineMp3(List<String> inputFiles, String outputfullName)
        {
            // Raw MP3 frames are concatenated without re-encoding, so inputs should share sample
            // rate and channel layout for a consistent stream.
            using (var outPutStream = new FileStream(outputfullName, FileMode.Create))
            {
                foreach (var inputFile in inputFiles)
                {
                    Mp3FileReader reader = new Mp3FileReader(inputFile);
                    //是否是第一段音频，是则拷贝Id3V2
                    if (reader.Id3v2Tag != null && outPutStream.Position == 0)
                    {
                        outPutStream.Write(reader.Id3v2Tag.RawData, 0, reader.Id3v2Tag.RawData.Length);
                    }
                    Mp3Frame frame = null;
                    while ((frame = reader.ReadNextFrame()) != null)
                    {
                        outPutStream.Write(frame.RawData, 0, frame.RawData.Length);
                    }
                    reader.Dispose();
                }
            }
        }


        public static void CombineWav(List<String> inputFiles, String outputfullName)
        {
            // we will use the output from the first input waveProvider - 
            //should really check they are all the same type
            WaveStream firstReader = new WaveFileReader(inputFiles[0]);
            // The output format comes from the first file only; later files are written as raw PCM
            // bytes without conversion, so they must decode to the same format.
            WaveFormat outputFormat = WaveFormatConversionStream.CreatePcmStream(firstReader).WaveFormat;
            firstReader.Dispose();

            // create a new output waveProvider based on the format of the first
            using (WaveFileWriter waveFileWriter = new WaveFileWriter(outputfullName, outputFormat))
            {
                foreach (var inputFile in inputFiles)
                {
                    using (WaveStream reader = WaveFormatConversionStream.CreatePcmStream(new WaveFileReader(inputFile)))
                    {
                        // Whole file is loaded into memory; lengths over int range break the
                        // buffer. Only the bytes each Read returns are written.
                        byte[] buffer = new byte[reader.Length];
                        reader.Position = 0;
                        int read;
                        while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            waveFileWriter.Write(buffer, 0, read);
                        }
                    }
                }
            }
        }
    }
}
