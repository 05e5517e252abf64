/*
 * Wires AutoUpdater.NET to a custom version check and keeps the installed version in a local file.
 * StartCheck sets the library options, subscribes two handlers and starts the check. The parse
 * handler keeps the downloaded XML and builds the update info from it. The exit handler saves that
 * XML as the new local version and closes the app, and the next run reads the file back.
 */
using AutoUpdaterDotNET;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

public static class AutoUpdateHelper
{
    private static Mandatory _mandatory;

    private static string _remoteData;

    private const string _xmlFileName = "version";

    private static bool _isWinFormsApplication;

    public static void StartCheck(AutoUpdate2.AutoUpdateOptions options)
    {
        // Taken on the calling thread when the check starts; the exit handler uses it to choose
        // between WinForms and WPF shutdown.
        _isWinFormsApplication = System.Windows.Forms.Application.MessageLoop;
        _mandatory = new Mandatory //强制更新
        {
            UpdateMode = AutoUpdaterDotNET.Mode.Normal,
            Value = options.IsMandatory
        };
        AutoUpdater.RemindLaterTimeSpan = RemindLaterFormat.Hours;//提醒我稍后以小时
        AutoUpdater.AppTitle = options.AppTitle;
        AutoUpdater.BasicAuthXML = new AutoUpdate2.BasicAuthXML();//http请求使用utf8编码
        AutoUpdater.BasicAuthDownload = new AutoUpdate2.BasicAuthDownload(); //使用MyWebClient2来下载文件

        AutoUpdater.ParseUpdateInfoEvent += AutoUpdater_ParseUpdateInfoEvent; //解析xml，就是检查更新的地方
        AutoUpdater.ApplicationExitEvent += AutoUpdater_ApplicationExitEvent; // 退出应用，进行更新
        AutoUpdater.Start(options.AppUpdateXmlUrl);   //版本检查文件

        if (options.IsCreateShortcut)
            CreateDesktopShortcut(options);//创建快捷方式
    }

    private static void CreateDesktopShortcut(AutoUpdate2.AutoUpdateOptions options)
    {
        try
        {
            var shortcutLnkFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                $"{options.AppTitle}.lnk");
            var shortcutTargetPath = options.ShortcutTargetPath ?? Application.ExecutablePath;
            // Null options fall back in turn: the target to this executable, the working directory
            // to the target's folder, and the icon to the target itself.
            var shortcutWorkingDirectory = options.ShortcutWorkingDirectory ?? Path.GetDirectoryName(shortcutTargetPath);
            var shortcutIconLocation = options.ShortcutIconLocation ?? shortcutTargetPath;

            // Any existing shortcut is made writable and deleted first, so the shortcut is rebuilt
            // on every call.
            if (File.Exists(shortcutLnkFilePath))
            {
                File.SetAttributes(shortcutLnkFilePath, FileAttributes.Normal);
                File.Delete(shortcutLnkFilePath);
            }

            if (!File.Exists(shortcutLnkFilePath))
                AutoUpdate2.ShortcutHelper.CreateShortcut(shortcutLnkFilePath, shortcutTargetPath, shortcutWorkingDirectory,
                    shortcutIconLocation);
        }
        catch (Exception)
        {
            //ignored
        }
    }

    private static void AutoUpdater_ApplicationExitEvent()
    {
        // Saves the remote XML as UTF-16 bytes in Base64 under the relative name version, in the
        // current directory; the parse handler reverses these steps.
        if (!string.IsNullOrEmpty(_remoteData))
        {
            File.WriteAllText(_xmlFileName, Convert.ToBase64String(Encoding.Unicode.GetBytes(_remoteData)), //写入本地版本xml
                Encoding.Unicode);
        }
        if (_isWinFormsApplication) //如果是windows窗体程序
        {
            System.Windows.Forms.Application.Exit();
        }
        else
        {
            // Shutdown is queued on the WPF dispatcher; with no WPF application, the process ends
            // at once with code 0.
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(()=>{System.Windows.Application.Current.Shutdown();}));
            else
                Environment.Exit(0);
        }
    }

    private static void AutoUpdater_ParseUpdateInfoEvent(ParseUpdateInfoEventArgs args) //解析xml，最新版本检查的地方
    {
        try
        {
            _remoteData = args.RemoteData;
            var info = Deserialize<AutoUpdate2.UpdateInfo>(args.RemoteData);
            // With no local file, the library's installed version is left as it is; otherwise it
            // becomes the Version saved by the last update, e.g. 1.2.3.
            if (File.Exists(_xmlFileName))
            {
                var localInfo = Deserialize<AutoUpdate2.UpdateInfo>(Encoding.Unicode.GetString(
                    Convert.FromBase64String(File.ReadAllText(_xmlFileName,Encoding.Unicode))));
                AutoUpdater.InstalledVersion = new Version(localInfo.Version);
            }
            args.UpdateInfo = new UpdateInfoEventArgs
            {
                DownloadURL = info.Url,
                CurrentVersion = info.Version,
                Mandatory = _mandatory,
            };
            // A blank Md5 sets no checksum, so the download is not verified.
            if (!string.IsNullOrWhiteSpace(info.Md5))
            {
                args.UpdateInfo.CheckSum = new CheckSum
                {
                    Value = info.Md5.Trim(),
                    HashingAlgorithm = "MD5"
                };
            }
        }
        catch (Exception e)
        {
            // Any failure, such as malformed XML or an unparsable version string, is shown in a
            // message box instead of being thrown.
            MessageBox.Show("获取更新文件异常," + e.Message);
        }
    }

    private static T Deserialize<T>(string xml)
    {
        using (var sr = new StringReader(xml))
        {
            var xmldes = new XmlSerializer(typeof(T));
            return (T)xmldes.Deserialize(sr);
        }
    }
}
