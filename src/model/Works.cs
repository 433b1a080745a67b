/*
 * One saved work row, also used as a row of the batch synthesis list. It holds the voice, volume,
 * speed and pitch used, the background music with two volume levels, the source text, and status
 * and result text.
 */
using System;

namespace elteNia.model
{
    /// <summary>
    /// 作品库（works 表）的一行，也是批量合成列表的一行
    /// </summary>
    public class Works
    {
        public String FileName { get; set; }
        public String Title { get; set; }
        public String Type { get; set; }
        public String Create_time { get; set; }
        public String Status { get; set; }
        public String OssKey { get; set; }
        public String Voice_name { get; set; }
        /// <summary>
        /// Voice settings taken together with Voice_name; BgVolume1 and BgVolume2 go with Bg_music.
        /// </summary>
        public int Volume { get; set; }
        public int Speed { get; set; }
        public int Pitch { get; set; }
        public String Bg_music { get; set; }
        public String Ptext { get; set; }
        public int BgVolume1 { get; set; }
        public int BgVolume2 { get; set; }
        public String Detail { get; set; }
        public String Result { get; set; }
    }
}
