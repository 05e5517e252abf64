/*
 * Holds the settings and hooks that plug into AutoUpdater.NET: the options object the update
 * helper reads, two IAuthentication hooks the library calls with its web client, and the XML shape
 * of the remote version file. The XML hook only sets UTF-8 decoding. The download hook swaps in a
 * client whose requests time out after ten minutes.
 */
using System;
using System.Net;
using AutoUpdaterDotNET;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Text;

namespace AutoUpdate2
{
    public class AutoUpdateOptions
    {
        public bool IsMandatory { get; set; } = true;

        public AutoUpdateOptions(string appTitle, string appUrl)
        {
            AppTitle = appTitle;
            AppUpdateXmlUrl = appUrl;
        }

        /// <summary>
        /// 应用更新Xml
        /// </summary>
        public string AppUpdateXmlUrl { get; set; }

        /// <summary>
        /// 应用标题
        /// </summary>
        public string AppTitle { get; set; }

        /// <summary>
        /// 是否在桌面创建快捷方式
        /// </summary>
        public bool IsCreateShortcut { get; set; }

        /// <summary>
        /// 快捷方式目标路径
        /// 为空取程序自身路径
        /// </summary>
        public string ShortcutTargetPath { get; set; }

        /// <summary>
        /// 快捷方式工作目录
        /// 为空取目标文件目录
        /// </summary>
        public string ShortcutWorkingDirectory { get; set; }

        /// <summary>
        /// 快捷方式图标路径
        /// 为空取目标文件
        /// </summary>
        public string ShortcutIconLocation { get; set; }
    }

    public class BasicAuthXML : IAuthentication
    {
        public void Apply(ref MyWebClient webClient)
        {
            webClient.Encoding = Encoding.UTF8;
        }
    }
    /// <summary>
    /// 设置请求超时时间
    /// </summary>
    public class MyWebClient2 : MyWebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var wr = base.GetWebRequest(address);
            // Ten minutes gives 600000 ms, since WebRequest.Timeout is in milliseconds, so long
            // downloads outlast the default timeout.
            wr.Timeout = (int)TimeSpan.FromMinutes(10d).TotalMilliseconds;
            return wr;
        }
    }

    /// <summary>
    /// 文件下载设置
    /// 使用MyWebClient2进行文件下载，设置超时时间为10分钟
    /// </summary>
    public class BasicAuthDownload : IAuthentication
    {
        public void Apply(ref MyWebClient webClient)
        {
            // Replaces the caller's client through the ref parameter, so any settings already on
            // the passed client are dropped.
            webClient = new MyWebClient2();
        }
    }

    /// <summary>
    /// The root element must be named UpdateInfo in no namespace, and each property maps to a child
    /// element of the same name; the helper reads only Version, Url and Md5.
    /// </summary>
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "UpdateInfo")]
    public class UpdateInfo
    {
        /// <remarks />
        public string Version { get; set; }

        /// <remarks />
        public string Url { get; set; }

        /// <remarks />
        public DateTime Time { get; set; }

        /// <remarks />
        public object Content { get; set; }

        public string Md5 { get; set; }

        public string UpdateUrl { get; set; }
    }

}
