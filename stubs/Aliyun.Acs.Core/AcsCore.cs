// Stand-in for the Aliyun Acs core SDK (not served), the sign-in service that hands out the
// speech tokens of the Aliyun voices. No network: CreateToken answers with a token made from the
// request and the profile; any other action is refused with a ClientException.
using System;

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile
    {
        string RegionId { get; }

        string AccessKeyId { get; }
    }

    public class DefaultProfile : IClientProfile
    {
        public string RegionId { get; private set; }

        public string AccessKeyId { get; private set; }

        public static DefaultProfile GetProfile(string regionId, string accessKeyId, string secret)
        {
            return new DefaultProfile { RegionId = regionId, AccessKeyId = accessKeyId };
        }
    }
}

namespace Aliyun.Acs.Core.Exceptions
{
    public class ClientException : Exception
    {
        public ClientException(string errorCode, string errorMessage) : base(errorCode + ": " + errorMessage)
        {
        }
    }
}

namespace Aliyun.Acs.Core
{
    using Aliyun.Acs.Core.Exceptions;
    using Aliyun.Acs.Core.Profile;

    public class CommonRequest
    {
        public string Domain { get; set; }

        public string Version { get; set; }

        public string Action { get; set; }
    }

    public class CommonResponse
    {
        public string Data { get; set; }
    }

    public class DefaultAcsClient
    {
        private IClientProfile profile;

        public DefaultAcsClient(IClientProfile profile)
        {
            this.profile = profile;
        }

        public CommonResponse GetCommonResponse(CommonRequest request)
        {
            if (!"CreateToken".Equals(request.Action))
            {
                throw new ClientException("SDK.InvalidAction", request.Action + " is not served by this stand-in");
            }
            long expireTime = (long)(DateTime.UtcNow.AddDays(1) - new DateTime(1970, 1, 1)).TotalSeconds;
            string data = string.Format("{{\"Token\":{{\"Id\":\"{0}\",\"ExpireTime\":{1},\"UserId\":\"{2}\"}},\"NlsRequestId\":\"{3}\",\"RequestId\":\"{3}\"}}",
                Guid.NewGuid().ToString("N"), expireTime, profile.AccessKeyId, Guid.NewGuid().ToString("N"));
            return new CommonResponse { Data = data };
        }
    }
}
