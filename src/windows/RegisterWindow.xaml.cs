/*
 * Lets the user enter and submit a register code and records the outcome in the application
 * settings. The code is stored first and then sent through OperateHttpWeb.Register. The reply text
 * sets isRegistered and the edition kept in Version, which MoreAuditionWindow checks before it
 * saves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elteNia.api;
using elteNia.model;
using elteNia.util;

namespace elteNia.windows
{
    /// <summary>
    /// RegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterWindow : Window
    {
        public RegisterWindow()
        {
            InitializeComponent();
            // Pre-fills the stored code so that a user can resubmit without retyping it.
            this.textBox.Password = Properties.Settings.Default.RegisterCode;
            if (Properties.Settings.Default.isRegistered)
            {
                this.msgTBox.Text = "已注册";
            }
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            Register();
        }

        private void Register()
        {
            try
            {
                string password = this.textBox.Password;
                // Saved before the empty check, so submitting an empty box clears the stored code
                // and leaves isRegistered as it was.
                Properties.Settings.Default.RegisterCode = password;
                Properties.Settings.Default.Save();

                if (string.IsNullOrEmpty(password))
                {
                    this.msgTBox.Text = "请填写注册码";
                    return;
                }

                string msg = OperateHttpWeb.Register();
                if (string.IsNullOrEmpty(msg))
                {
                    this.msgTBox.Text = "注册失败，未返回数据";
                    Properties.Settings.Default.isRegistered = false;
                    Properties.Settings.Default.Save();
                    return;
                }
                // Any reply that contains fail counts as a rejection; on every failure path
                // Version keeps its previous value.
                if (msg.IndexOf("fail") > -1)
                {
                    this.msgTBox.Text = "注册失败：" + msg.Trim();
                    Properties.Settings.Default.isRegistered = false;
                    Properties.Settings.Default.Save();
                    return;
                }
                // Any other reply counts as success: the edition is 高级版 if the text contains that
                // word and 标准版 otherwise, so a reply of ok gives 标准版.
                string version = "标准版";
                if (msg.IndexOf("高级版") > -1)
                {
                    version = "高级版";
                }
                this.msgTBox.Text = "注册成功(" + version + ")";
                Properties.Settings.Default.Version = version;
                Properties.Settings.Default.isRegistered = true;
                Properties.Settings.Default.Save();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marks the click as handled so it is not routed further; the URL is passed to
                // Process.Start, and any failure is ignored.
                e.Handled = true;
                string url = "https://www.shop.example/goumaiDub.html";
                if (!string.IsNullOrWhiteSpace(url))
                {
                    System.Diagnostics.Process.Start(url);
                }

            }
            catch { }
        }
    }
}
