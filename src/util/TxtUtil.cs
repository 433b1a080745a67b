using System.IO;
using System.Text;

namespace elteNia.util
{
    class TxtUtil
    {
        /// <summary>
        /// 读取文本文件，编码由 EncodingType 判断。Where the system default is UTF-8 (Mono), a Chinese
        /// text that is not valid UTF-8 is read as GBK, the default of a Chinese Windows.
        /// </summary>
        public static string TxtRead(string path)
        {
            Encoding encoding = EncodingType.GetType(path);
            if (encoding.CodePage == Encoding.UTF8.CodePage)
            {
                encoding = new UTF8Encoding(false, true);
            }
            try
            {
                return File.ReadAllText(path, encoding);
            }
            catch (DecoderFallbackException)
            {
                return File.ReadAllText(path, Encoding.GetEncoding("GBK"));
            }
        }
    }
}
