/*
 * Extracts a zip into targetDir one entry at a time, creating each entry's folder before writing
 * it and overwriting files already there.
 */
using System.IO;
using System.IO.Compression;

namespace elteNia.util
{
    class ZipHelper
    {
        /// <summary>
        /// 解压 zip 文件到目录，覆盖已有文件，中途失败的解压可以重来
        /// </summary>
        public void UnZip(string zipFile, string targetDir)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // As ExtractToDirectory, no entry may be written outside targetDir.
                    string path = Path.GetFullPath(Path.Combine(targetDir, entry.FullName));
                    // Both sides are full paths, so an entry such as ../x that resolves outside
                    // targetDir throws before it is written. Entries extracted before it stay on
                    // disk.
                    if (!path.StartsWith(Path.GetFullPath(targetDir)))
                    {
                        throw new IOException("解压路径不在目录内：" + entry.FullName);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // An entry with an empty Name is a folder, which CreateDirectory above has
                    // already made, so only files are extracted.
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(path, true);
                    }
                }
            }
        }
    }
}
