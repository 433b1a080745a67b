/*
 * Reads a .docx with NPOI's XWPFDocument, appending each entry of document.Paragraphs with a CRLF.
 */
using System;
using System.IO;
using System.Text;
using NPOI.XWPF.UserModel;

namespace elteNia.util
{
    class WordUtil
    {
        /// <summary>
        /// 读取 .docx 文档的段落文本
        /// </summary>
        public static string WordRead(string path)
        {
            // Only the .doc extension is refused. Any other file goes to XWPFDocument whatever its
            // name, which throws if it is not a valid docx.
            if (path.EndsWith(".doc", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("不支持 .doc 格式，请另存为 .docx 后再添加");
            }
            StringBuilder text = new StringBuilder();
            using (FileStream fs = File.OpenRead(path))
            {
                XWPFDocument document = new XWPFDocument(fs);
                foreach (XWPFParagraph paragraph in document.Paragraphs)
                {
                    text.Append(paragraph.Text).Append("\r\n");
                }
            }
            return text.ToString();
        }
    }
}
