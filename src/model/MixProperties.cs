/*
 * One track of a mix: its file and two volume levels.
 */
using System;

namespace elteNia.model
{
    /// <summary>
    /// 混音的一路声音，音量为 0-100
    /// </summary>
    public class MixProperties
    {
        public String FileName { get; set; }
        public int Volume { get; set; }
        public int Volume2 { get; set; }
    }
}
