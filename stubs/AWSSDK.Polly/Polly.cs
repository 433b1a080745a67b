// Stand-in for AWSSDK.Polly (not served): SynthesizeSpeech speaks the request's text with the
// system's espeak-ng and returns it as MP3 made by ffmpeg. RegionEndpoint comes from the served
// AWSSDK.Core.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Amazon.Polly.Model;

namespace Amazon.Polly
{
    public class OutputFormat
    {
        public static readonly OutputFormat Mp3 = new OutputFormat();
    }

    public class TextType
    {
        public static readonly TextType Text = new TextType();
    }

    public class AmazonPollyClient
    {
        /// <summary>
        /// The keys and region are dropped in this stub, while the AWS client uses them to sign and
        /// route its calls.
        /// </summary>
        public AmazonPollyClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
        }

        /// <summary>
        /// VoiceId, TextType, OutputFormat and LexiconNames are ignored here, and SampleRate goes
        /// straight to ffmpeg. The AWS client sends all of these to the Polly service.
        /// </summary>
        public SynthesizeSpeechResponse SynthesizeSpeech(SynthesizeSpeechRequest request)
        {
            string baseName = Path.Combine(Path.GetTempPath(), "polly" + Guid.NewGuid().ToString("N"));
            try
            {
                File.WriteAllText(baseName + ".txt", request.Text, new UTF8Encoding(false));
                Run("espeak-ng", "-v cmn -w \"" + baseName + ".wav\" -f \"" + baseName + ".txt\"");
                Run("ffmpeg", "-y -loglevel error -i \"" + baseName + ".wav\" -ar " + request.SampleRate + " \"" + baseName + ".mp3\"");
                return new SynthesizeSpeechResponse { AudioStream = new MemoryStream(File.ReadAllBytes(baseName + ".mp3")) };
            }
            finally
            {
                foreach (string ext in new[] { ".txt", ".wav", ".mp3" })
                {
                    File.Delete(baseName + ext);
                }
            }
        }

        private static void Run(string fileName, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new InvalidOperationException(fileName + " failed with exit code " + p.ExitCode);
                }
            }
        }
    }
}

namespace Amazon.Polly.Model
{
    public class SynthesizeSpeechRequest
    {
        public List<string> LexiconNames { get; set; }

        public OutputFormat OutputFormat { get; set; }

        public string SampleRate { get; set; }

        public string Text { get; set; }

        public TextType TextType { get; set; }

        public string VoiceId { get; set; }
    }

    public class SynthesizeSpeechResponse
    {
        public Stream AudioStream { get; set; }
    }
}
