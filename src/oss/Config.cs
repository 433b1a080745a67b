/*
 * Static defaults for speech-synthesis credentials, the dubbing order secret and OSS access. The
 * fields are public and not readonly, so any code can replace them at run time. PutObjectSample
 * reads Endpoint, AccessKeyId and AccessKeySecret on every upload.
 */
namespace Aliyun.OSS.Samples
{
    /// <summary>
    /// 讯飞在线语音合成、真人配音订单和 OSS 的默认密钥
    /// </summary>
    public class Config
    {
        public static string iFly_tts_APPID = "YOUR_IFLY_APPID";
        public static string iFly_tts_APIKey = "YOUR_IFLY_APIKEY";
        public static string iFly_tts_APISecret = "YOUR_IFLY_APISECRET";

        public static string dubAppsecretKey = "YOUR_DUB_APPSECRET_KEY";

        public static string Endpoint = "oss-cn-shanghai.aliyuncs.com";
        public static string AccessKeyId = "YOUR_OSS_ACCESS_KEY_ID";
        public static string AccessKeySecret = "YOUR_OSS_ACCESS_KEY_SECRET";
        public static string dubBucketName = "YOUR_BUCKET_NAME";
    }
}
