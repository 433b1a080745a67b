using System;
using System.Collections.Generic;

namespace elteNia.model
{
    /// <summary>
    /// 一行字幕，时间格式为 hh:mm:ss,fff
    /// </summary>
    public class Srt
    {
        public int Index { get; set; }
        public String StartTime { get; set; }
        public String EndTime { get; set; }
        public String Fyr { get; set; }
        /// <summary>
        /// An AuditionPerson, or a voice id string.
        /// </summary>
        public Object FyrId { get; set; }
        public int Speed { get; set; }
        public int Pitch { get; set; }
        public String Content { get; set; }
        public List<Part> Parts { get; set; }
    }
}
