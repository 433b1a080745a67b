// Stand-in for the TencentCloud SDK (not served): the TextToVoice response model that
// elteNia.tencent.TextToVoice fills from the service's JSON reply.
namespace TencentCloud.Aai.V20180522.Models
{
    public class TextToVoiceResponse
    {
        public string Audio { get; set; }

        public string SessionId { get; set; }

        public string RequestId { get; set; }
    }
}
