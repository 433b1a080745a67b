// Stand-in for RestSharp 104's RestSharp.Contrib (not served): HttpUtility.UrlEncode handed on to
// the framework's System.Web.HttpUtility.
using System.Text;

namespace RestSharp.Contrib
{
    public class HttpUtility
    {
        public static string UrlEncode(string str, Encoding e)
        {
            return System.Web.HttpUtility.UrlEncode(str, e);
        }
    }
}
