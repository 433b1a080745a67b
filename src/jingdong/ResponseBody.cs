/*
 * JSON reply shape read by T2S; only code "10000" makes it save result's audio.
 */
using System;

namespace elteNia.jingdong {
    class ResponseBody {
        public String code { get; set; }
        public bool charge { get; set; }
        public Int64 remainTimes { get; set; }
        public Int64 remainSeconds { get; set; }
        public String msg { get; set; }
        public BodyResult result { get; set; }
    }
}
