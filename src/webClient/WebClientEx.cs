/*
 * A WebClient whose every request gets this Timeout value, set before the request is returned.
 */
using System;
using System.Net;

namespace elteNia.webClient
{
    class WebClientEx : WebClient
    {
        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var webRequest = base.GetWebRequest(address);
            webRequest.Timeout = this.Timeout;
            return webRequest;
        }
    }
}
