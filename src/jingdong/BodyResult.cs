/*
 * Nested reply payload; T2S decodes its Base64 audio field into the saved sound file.
 */
using System;

namespace elteNia.jingdong {
    public class BodyResult  {
        public int status { get; set; }
        public String message { get; set; }
        public String request_id { get; set; }
        public int index { get; set; }
        public String audio { get; set; }
    }
}
