/*
 * Runs the main window. The constructor starts three steps in order: a component download on older
 * Windows, a registration check, and a one-time copy of the database. The first two run on
 * background threads and report back only through Dispatcher.BeginInvoke. On Loaded, each tab
 * frame goes to its page, then the server is asked for the latest version and the result is shown
 * in MsgTBlock. MsgTBlock's DataContext carries a URL that a left click opens. Registration state
 * lives in Settings.Default: Verification writes it and registerBtn_Click reads it after the
 * dialog closes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using WPF.DazzleUI2.Controls;
using elteNia.api;
using elteNia.log;
using elteNia.model;
using elteNia.Properties;
using elteNia.util;
using elteNia.windows;

namespace elteNia
{
    public partial class MainWindow : DazzleWindow
    {

        /// <summary>
        /// InitializeComponent must come first because showMsg and Verification's callback use
        /// MsgTBlock and reTB. SetUpPlug and Verification only queue background work, so InitDb
        /// runs without waiting for them.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            SetUpPlug();//安装插件

            Verification();//验证注册码

            InitDb();//首次运行 把 db/base.db 复制为 db/mydb.db
        }

        /// <summary>
        /// Runs on the UI thread during Loaded. It takes the version by stripping the title prefix
        /// from titleLabel and compares it as an exact string with the server's value. For example,
        /// a title ending "V3.5" and a server version "3.6" give the download message. Any
        /// exception, such as a network error or bad JSON, leaves MsgTBlock unchanged.
        /// </summary>
        private void ShowVersion()
        {
            try
            {
                String url = "/sysOther/getSoftVersion";
                Dictionary<String, String> bodyParams = new Dictionary<string, string>();
                bodyParams.Add("soft", "dubPC");
                SysVersion sysVersion = JsonConvert.DeserializeObject<SysVersion>(ApiUtil.get(url, bodyParams));
                if (sysVersion != null)
                {
                    String ver = this.titleLabel.Content.ToString().Replace("好易迅配音专家V", "");
                    if (ver.Equals(sysVersion.version))
                    {
                        this.MsgTBlock.Text = "软件当前版本" + ver + "，最新版本" + ver + "，已经是最新版";
                    }
                    else
                    {
                        this.MsgTBlock.Text = "软件当前版本" + ver + "，最新版本" + sysVersion.version + "，点击下载安装最新版";
                        // Stores the download URL for MsgTBlock_MouseLeftButtonDown to open. The
                        // up-to-date branch leaves DataContext as it was.
                        this.MsgTBlock.DataContext = sysVersion.url;

                    }

                }
                else
                {
                    // A null result, which Json.NET returns for a "null" body, points the click at
                    // a help page instead.
                    this.MsgTBlock.Text = "未返回数据，一般由版本或本机时间引起，点击查看解决办法";
                    this.MsgTBlock.DataContext = "https://www.dubsoft.example/wfhsj.html";
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// ShowVersion comes last so its network wait starts only after every frame has been given
        /// its page.
        /// </summary>
        private void DazzleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //加载默认界面 有声视频创作
            yyhcFrame.Navigate(new Uri("pages/DubPage.xaml", UriKind.Relative));
            //加载批量化创作
            plhcFrame.Navigate(new Uri("pages/BatchPage.xaml", UriKind.Relative));
            zrpyFrame.Navigate(new Uri("pages/RealPersonPage.xaml", UriKind.Relative));
            //加载混音处理
            mixFrame.Navigate(new Uri("pages/MixPage.xaml", UriKind.Relative));

            videoDubFrame.Navigate(new Uri("pages/VideoPage.xaml", UriKind.Relative));
            //加载作品库
            worksFrame.Navigate(new Uri("pages/WorksPage.xaml", UriKind.Relative));

            toolFrame.Navigate(new Uri("pages/ToolsPage.xaml", UriKind.Relative));
            helpFrame.Navigate(new Uri("pages/HelpPage.xaml", UriKind.Relative));

            ShowVersion();
        }


        /// <summary>
        /// Lets other code switch tabs by position. An exception from setting the index is
        /// swallowed, so the selection stays where it was.
        /// </summary>
        public void TabControl(Int32 index)
        {
            try
            {
                this.MyTabControl.SelectedIndex = index;
            }
            catch (Exception ex)
            {
            }
        }

        private void DazzleWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void DazzleWindow_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The dialog is modal, so the settings read below already reflect whatever the dialog
        /// stored before it closed.
        /// </summary>
        private void registerBtn_Click(object sender, RoutedEventArgs e)
        {
            RegisterWindow registerWindow = new RegisterWindow();
            registerWindow.Owner = this;
            registerWindow.ShowDialog();

            if (Properties.Settings.Default.isRegistered)
            {
                reTB.Text = "已注册（" + Properties.Settings.Default.Version + "）";
            }
            else
            {
                reTB.Text = "注册";
            }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not just this window.
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Any state other than Maximized, including Minimized, switches to Maximized.
        /// </summary>
        private void maxBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }

        }

        private void minBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void skinBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void msgBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void settingBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 安装插件  下载FFmpeg
        /// </summary>
        private void SetUpPlug()
        {
            // Major version 6 and above covers Vista and later, so only XP-era systems (5.x) get
            // the download.
            if (Environment.OSVersion.Version.Major < 6)//当系统为XP的时候下载FFmpeg bin.zip
            {
                // Delegate BeginInvoke runs the download on a thread-pool thread, so the
                // constructor returns at once and progress reaches the UI only through showMsg.
                new System.Action(() =>
                {
                    if (DownLoadFFmpeg())
                    {
                        showMsg("XP系统初始化完成");
                    }


                }).BeginInvoke(null, null);
            }

        }

        /// <summary>
        /// 下载和解压插件文件
        /// </summary>
        private bool DownLoadFFmpeg()
        {
            try
            {
                showMsg("XP系统加载额外组件...");

                String baseDir = System.Environment.CurrentDirectory;


                String fileUrl = "https://downloads.dubsoft.example/%E8%BD%AF%E4%BB%B6/bin.zip";
                String savePath = baseDir + "/bin/bin.zip";
                // An existing zip is taken as already installed, so both the download and the
                // unzip are skipped.
                if (!System.IO.File.Exists(savePath))
                {

                    if (OperateHttpWeb.HttpDownload(fileUrl, savePath))
                    {

                        ZipHelper zipHelper = new ZipHelper();
                        zipHelper.UnZip(savePath, baseDir + "/bin/");
                    }
                    else
                    {
                        // Throwing sends a failed download through the same catch as an unzip
                        // failure.
                        throw new System.Net.WebException("组件下载失败");
                    }
                }

                showMsg("加载组件完成");
                return true;
            }
            catch (Exception e)
            {
                // The zip of a failed download or unzip is removed, so the next start tries again.
                showMsg("加载组件失败：" + e.Message);
                System.IO.File.Delete(System.Environment.CurrentDirectory + "/bin/bin.zip");
                return false;
            }
        }


        /// <summary>
        /// When a new msc.dlll is present, the current msc.dll is renamed to msc.dllold and the new
        /// file takes its name. The old file must move first because File.Move fails when the
        /// target exists. If msc.dllold already exists, the first move throws and nothing is
        /// swapped.
        /// </summary>
        private void MoveDLL()
        {
            try
            {
                if (System.IO.File.Exists(System.Environment.CurrentDirectory + "/msc.dlll"))
                {
                    System.IO.File.Move("msc.dll", "msc.dllold");
                    System.IO.File.Move("msc.dlll", "msc.dll");
                }
            }
            catch (Exception e)
            {

            }
        }



        /// <summary>
        /// The server is asked only when a registration code is stored; without one, both settings
        /// are reset in memory and not saved. In the server branch, the settings are written and
        /// saved on the background thread, while reTB is updated through the dispatcher.
        /// </summary>
        private void Verification()
        {
            if (!System.String.IsNullOrEmpty(Settings.Default.RegisterCode))
            {
                new System.Action(() =>
                {
                    String result = OperateHttpWeb.Verification();
                    // A substring test decides the edition. For example, a result containing both
                    // "success" and "高级版" gives 高级版, and "success" alone gives 标准版.
                    if (result.IndexOf("success") > -1)
                    {
                        String version = "标准版";
                        if (result.IndexOf("高级版") > -1)
                        {
                            version = "高级版";
                        }
                        this.Dispatcher.BeginInvoke((Delegate)new System.Action(() =>
                        {
                            reTB.Text = "已注册(" + version + ")";

                        }), DispatcherPriority.SystemIdle, null);

                        Settings.Default.Version = version;
                        Settings.Default.isRegistered = true;
                    }
                    else
                    {
                        Settings.Default.Version = "标准版";
                        Settings.Default.isRegistered = false;
                    }
                    Settings.Default.Save();

                    // Serializing a string yields a quoted, escaped JSON string, and that is the
                    // form passed to AlibabaLog.PutData.
                    String jrstr = Newtonsoft.Json.JsonConvert.SerializeObject(result);
                    AlibabaLog.PutData(AlibabaLog.Login, jrstr, "s2t");

                }).BeginInvoke(null, null);
            }
            else
            {
                Settings.Default.Version = "标准版";
                Settings.Default.isRegistered = false;
            }
        }


        /// <summary>
        /// Can be called from background threads because the text update is marshalled onto the UI
        /// dispatcher. SystemIdle priority makes it wait until higher-priority UI work is done.
        /// </summary>
        private void showMsg(String msg)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.MsgTBlock.Text = msg;

            }), DispatcherPriority.SystemIdle, null);
        }

        /// <summary>
        /// The copy happens only when mydb.db is absent, so an existing database is never replaced.
        /// A failure, such as a missing base.db, is ignored.
        /// </summary>
        private void InitDb()
        {
            try
            {
                String dbFile = "db\\mydb.db";
                if (!System.IO.File.Exists(dbFile))
                {
                    System.IO.File.Copy("db\\base.db", dbFile);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Only absolute http or https URLs are handed to the shell to open. Anything else does
        /// nothing, and so does a null DataContext, whose ToString throws into the empty catch.
        /// </summary>
        private void MsgTBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                String url = this.MsgTBlock.DataContext.ToString();
                Uri uri;
                if (!String.IsNullOrWhiteSpace(url)
                    && Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(uri.AbsoluteUri);
                }
            }
            catch
            {

            }
        }
    }
}
