using System;

namespace elteNia.model
{
    /// <summary>
    /// 一段配音：文本、停顿或音频文件
    /// </summary>
    public class Part
    {
        public String Text { get; set; }
        /// <summary>
        /// Null means silence of length Time.
        /// </summary>
        public String FileName { get; set; }
        /// <summary>
        /// Zero on a voice part means the whole clip.
        /// </summary>
        public TimeSpan Time { get; set; }
        /// <summary>
        /// The part's own voice, set by a voice header; null means the root voice.
        /// </summary>
        public KDXFText2SoundParamter param { get; set; }
    }
}
