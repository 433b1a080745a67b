/*
 * Timing settings for the mix page: voice start, voice loop count and interval, voice length,
 * background end, plus the voice file name.
 */
using System;

namespace elteNia.model
{
    /// <summary>
    /// 混音页面的时间设置，单位为毫秒
    /// </summary>
    public class MixPageModel
    {
        public int nSoundStartTime { get; set; }
        public int nSoundLoopTimes { get; set; }
        public int nSoudLoopInterval { get; set; }
        public int voiceLen { get; set; }
        public int nBgEndTime { get; set; }
        public String voiceFileName { get; set; }
    }
}
