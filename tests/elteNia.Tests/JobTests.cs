using System;
using System.Collections.Generic;
using elteNia.api;
using elteNia.model;
using elteNia.util;
using Newtonsoft.Json;
using Xunit;

namespace elteNia.Tests
{
    [Collection("app")]
    public class JobTests
    {
        [Fact]
        public void StartShowsTheServersVersion()
        {
            Dictionary<string, string> bodyParams = new Dictionary<string, string>();
            bodyParams.Add("soft", "dubPC");
            SysVersion sysVersion = JsonConvert.DeserializeObject<SysVersion>(ApiUtil.get("/sysOther/getSoftVersion", bodyParams));
            Assert.Equal("1.0.0.0", sysVersion.version);
            Assert.StartsWith("https://", sysVersion.url);
        }

        [Fact]
        public void RegisterAndVerificationAreRefused()
        {
            Properties.Settings.Default.RegisterCode = "ANY-CODE";
            foreach (string reply in new[] { OperateHttpWeb.Register(), OperateHttpWeb.Verification() })
            {
                Assert.Contains("fail", reply);
                Assert.DoesNotContain("success", reply);
            }
        }
    }
}
