/*
 * Groups string constants for building HTTP requests to an API gateway: standard header names,
 * method verbs, URL scheme prefixes, and the X-Ca-* header names used for signing and routing.
 * Every member is a const field, so its value is compiled into each caller.
 */
using System;

namespace aliyun_api_gateway_sdk.Constant
{
    public class HttpHeader
    {
        public const String HTTP_HEADER_ACCEPT = "Accept";
        public const String HTTP_HEADER_CONTENT_MD5 = "Content-MD5";
        public const String HTTP_HEADER_CONTENT_TYPE = "Content-Type";
        public const String HTTP_HEADER_USER_AGENT = "User-Agent";
        public const String HTTP_HEADER_DATE = "Date";
    }

    public class HttpMethod
    {
        public const String GET = "GET";
        public const String POST = "POST";
        public const String PUT = "PUT";
        public const String DELETE = "DELETE";
        public const String HEAD = "HEAD";
    }

    public class HttpSchema
    {
        /// <summary>
        /// The prefixes include "://", so a host name can be appended directly.
        /// </summary>
        public const string HTTP = "http://";
        public const string HTTPS = "https://";
    }

    public class SystemHeader
    {
        public const String X_CA_SIGNATURE = "X-Ca-Signature";
        public const String X_CA_SIGNATURE_HEADERS = "X-Ca-Signature-Headers";
        public const String X_CA_TIMESTAMP = "X-Ca-Timestamp";
        public const String X_CA_NONCE = "X-Ca-Nonce";
        public const String X_CA_KEY = "X-Ca-Key";
        public const String X_CA_STAGE = "X-Ca-Stage";
    }
}
