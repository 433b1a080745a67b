using System.IO.Compression;

namespace elteNia.util
{
    class ZipHelper
    {
        /// <summary>
        /// 解压 zip 文件到目录
        /// </summary>
        public void UnZip(string zipFile, string targetDir)
        {
            ZipFile.ExtractToDirectory(zipFile, targetDir);
        }
    }
}
