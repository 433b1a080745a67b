/*
 * Feedback form whose button requires non-blank contact details and message text, then posts both
 * trimmed to the advice endpoint and shows a message for each outcome.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace elteNia.control.help
{
    /// <summary>
    /// HelpUserControl3.xaml 的交互逻辑
    /// </summary>
    public partial class HelpUserControl3 : UserControl
    {
        public HelpUserControl3()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The range spans the whole rich-text document, so Text gives its plain content.
                TextRange textRange = new TextRange(content.Document.ContentStart, content.Document.ContentEnd);

                string text = textRange.Text;

                // Contact details are checked before the message, so only one prompt appears at a
                // time.
                if (string.IsNullOrWhiteSpace(tel.Text))
                {
                    MessageBox.Show("请填写您的联系方式");
                    return;
                }

                if (string.IsNullOrWhiteSpace(text))
                {
                    MessageBox.Show("请填写您的意见建议");

                    return;
                }

                //提交数据
                string url = "/sysOther/advice";

                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("tel", tel.Text.Trim());
                dict.Add("content", text.Trim());

                // post returns null when the request fails, and the user is told so.
                if (elteNia.api.ApiUtil.post(url, dict) == null)
                {
                    MessageBox.Show("提交失败，请检查网络后重试");
                    return;
                }

                MessageBox.Show("提交成功，感谢您的支持");

            }
            catch
            {

            }
        }
    }
}
