using System.IO;
using Microsoft.Win32;

namespace elteNia.util
{
    class FileDialogUtil
    {
        /// <summary>
        /// 保存文件对话框，取消时返回 null
        /// </summary>
        public static string SelectSaveFile(string name, string filter)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = name;
            dialog.Filter = filter;
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }
            return null;
        }

        /// <summary>
        /// As SelectSaveFile, with the name's own extension dropped so the filter's one is used.
        /// </summary>
        public static string SelectSaveFile2(string name, string filter)
        {
            return SelectSaveFile(Path.GetFileNameWithoutExtension(name), filter);
        }
    }
}
