/*
 * Guesses a text file's encoding from its bytes, reading the whole file from the stream's current
 * position. Bytes that scan as valid UTF-8, or start with the UTF-8 BOM, give UTF8. A FE FF or FF
 * FE start gives big- or little-endian UTF-16. Anything else falls back to Encoding.Default.
 */
using System;
using System.IO;
using System.Text;

namespace elteNia.util
{
    public class EncodingType
    {
        public static Encoding GetType(string FILE_NAME)
        {
            // The overload taking a file name opens the file read-only and closes it after
            // detection.
            using (FileStream fs = new FileStream(FILE_NAME, FileMode.Open, FileAccess.Read))
            {
                return GetType(fs);
            }

        }

        /// <summary>
        /// 通过给定的文件流，判断文件的编码类型
        /// </summary>
        /// <param name="fs">文件流</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetType(FileStream fs)
        {
            Encoding reVal = Encoding.Default;

            BinaryReader r = new BinaryReader(fs, System.Text.Encoding.Default);
            int i;
            // A length beyond int range fails TryParse and leaves i at 0, so nothing is read.
            int.TryParse(fs.Length.ToString(), out i);
            byte[] ss = r.ReadBytes(i);
            // An empty file makes ss[0] throw; a one-byte file that fails the UTF-8 scan throws on
            // ss[1].
            if (IsUTF8Bytes(ss) || (ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF))
            {
                reVal = Encoding.UTF8;
            }
            else if (ss[0] == 0xFE && ss[1] == 0xFF)
            {
                reVal = Encoding.BigEndianUnicode;
            }
            else if (ss[0] == 0xFF && ss[1] == 0xFE)
            {
                reVal = Encoding.Unicode;
            }
            // Closing the BinaryReader also closes the FileStream passed in.
            r.Close();
            return reVal;

        }

        /// <summary>
        /// 判断是否是不带 BOM 的 UTF8 格式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool IsUTF8Bytes(byte[] data)
        {
            // A counter of 1 means the next byte should start a character. A larger value is the
            // number of bytes the current character still needs, counting the one just read. For
            // example, lead byte 0xE4 (1110 0100) shows three leading 1 bits, so the counter
            // becomes 3 and two continuation bytes of the form 10xxxxxx are expected. Plain ASCII
            // never raises the counter, so an ASCII-only file counts as UTF-8.
            int charByteCounter = 1;　 //计算当前正分析的字符应还有的字节数
            byte curByte; //当前分析的字节.
            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];
                if (charByteCounter == 1)
                {
                    if (curByte >= 0x80)
                    {
                        //判断当前 
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }
                        //标记位首位若为非0 则至少以2个1开始 如:110XXXXX...........1111110X　
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    charByteCounter--;
                }
            }
            if (charByteCounter > 1)
            {
                // Data that ends partway through a multi-byte character throws here instead of
                // returning false, and GetType does not catch it.
                throw new Exception("非预期的byte格式");
            }
            return true;
        }
    }
}
