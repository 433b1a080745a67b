/*
 * Plain holder of seven string properties, ts, sign, vid, volume, speed, content and md5Content,
 * with no behavior.
 */
namespace dub.tool
{
    class SynthParamter
    {
        public string ts { get; set; }
        public string sign { get; set; }
        public string vid { get; set; }
        public string volume { get; set; }
        public string speed { get; set; }
        public string content { get; set; }
        public string md5Content{ get; set; }
    }
}
