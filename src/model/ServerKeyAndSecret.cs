/*
 * Credentials for one voice service: voice name, app id, key, secret.
 */
using System;

namespace elteNia.model
{
    public class ServerKeyAndSecret
    {
        public String voiceName { get; set; }
        public String appId { get; set; }
        public String appKey { get; set; }
        public String secretKey { get; set; }
    }
}
