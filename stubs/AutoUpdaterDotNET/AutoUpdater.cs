// 更新库 AutoUpdater.NET 的替代实现：此处没有源提供该包，只含 AutoUpdate2 调用的成员。
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace AutoUpdaterDotNET
{
    /// <summary>
    /// Only Normal is defined here, while the library's Mode also has forced values.
    /// </summary>
    public enum Mode { Normal }

    /// <summary>
    /// Only Hours is defined here, while the library also offers Minutes and Days.
    /// </summary>
    public enum RemindLaterFormat { Hours }

    public class Mandatory
    {
        public Mode UpdateMode { get; set; }

        public bool Value { get; set; }
    }

    public class CheckSum
    {
        public string Value { get; set; }

        public string HashingAlgorithm { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public string DownloadURL { get; set; }

        public string CurrentVersion { get; set; }

        public Mandatory Mandatory { get; set; }

        public CheckSum CheckSum { get; set; }
    }

    public class ParseUpdateInfoEventArgs : EventArgs
    {
        public string RemoteData { get; internal set; }

        public UpdateInfoEventArgs UpdateInfo { get; set; }
    }

    public interface IAuthentication
    {
        void Apply(ref MyWebClient webClient);
    }

    public class MyWebClient : WebClient
    {
    }

    public static class AutoUpdater
    {
        public static string AppTitle;

        public static RemindLaterFormat RemindLaterTimeSpan;

        public static IAuthentication BasicAuthXML;

        public static IAuthentication BasicAuthDownload;

        public static Version InstalledVersion = Assembly.GetEntryAssembly()?.GetName().Version;

        public static event Action<ParseUpdateInfoEventArgs> ParseUpdateInfoEvent;

        public static event Action ApplicationExitEvent;

        /// <summary>
        /// Runs synchronously on the calling thread and asks through plain message boxes, unlike
        /// AutoUpdater.NET, whose Start checks on a background worker and shows its own update and
        /// download forms.
        /// </summary>
        public static void Start(string url)
        {
            try
            {
                var args = new ParseUpdateInfoEventArgs { RemoteData = Client(BasicAuthXML).DownloadString(url) };
                ParseUpdateInfoEvent?.Invoke(args);
                var info = args.UpdateInfo;
                if (info == null || new Version(info.CurrentVersion) <= InstalledVersion)
                    return;
                if (info.Mandatory.Value)
                    MessageBox.Show($"有新版本 {info.CurrentVersion}，需要更新。", AppTitle);
                else if (MessageBox.Show($"有新版本 {info.CurrentVersion}，是否现在更新？", AppTitle,
                    MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;

                var file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(info.DownloadURL).LocalPath));
                Client(BasicAuthDownload).DownloadFile(info.DownloadURL, file);
                if (info.CheckSum != null)
                {
                    using (var hash = HashAlgorithm.Create(info.CheckSum.HashingAlgorithm))
                    using (var stream = File.OpenRead(file))
                    {
                        var hex = BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", "");
                        if (!string.Equals(hex, info.CheckSum.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            MessageBox.Show("更新文件校验失败,请重试。", AppTitle);
                            return;
                        }
                    }
                }

                Process.Start(file);
                if (ApplicationExitEvent != null)
                    ApplicationExitEvent();
                else
                    Application.Exit();
            }
            catch (Exception e)
            {
                MessageBox.Show("更新失败," + e.Message, AppTitle);
            }
        }

        private static MyWebClient Client(IAuthentication authentication)
        {
            var client = new MyWebClient();
            authentication?.Apply(ref client);
            return client;
        }
    }
}
