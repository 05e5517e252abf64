/*
 * Runs AutoUpdateHelper.StartCheck against a local HTTP server and records three things: how many
 * dialogs were answered, how many installer downloads happened, and whether the update's exit
 * ended the message loop. The server thread reads _served and bumps _downloads, and Check sets and
 * resets both before each run. Each test gets a fresh temporary current directory, so the relative
 * "version" file starts out absent.
 */
using AutoUpdaterDotNET;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

//服务器提供的安装程序就是本程序集，启动后立即退出
static class Program
{
    static void Main()
    {
    }
}

public class AutoUpdateHelperTests
{
    /// <summary>
    /// The installer is this test assembly, whose Main returns at once, so starting it ends
    /// immediately.
    /// </summary>
    private static readonly byte[] Installer = File.ReadAllBytes(typeof(Program).Assembly.Location);

    /// <summary>
    /// This is uppercase hex with no dashes, the same form the stub compares case-insensitively.
    /// </summary>
    private static readonly string Md5 = BitConverter.ToString(MD5.Create().ComputeHash(Installer)).Replace("-", "");

    private static readonly string Url = StartServer();

    private static string _served;

    private static int _downloads;

    //本机空闲端口上的服务器：提供更新xml与安装程序，并计数下载
    private static string StartServer()
    {
        // Binding port 0 yields a free port, and the listener is stopped so HttpListener can claim
        // the same port.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}/";
        tcp.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                // Any path other than /setup.exe gets the current xml, so update.xml receives
                // _served.
                var body = Encoding.UTF8.GetBytes(_served);
                if (context.Request.Url.AbsolutePath == "/setup.exe")
                {
                    body = Installer;
                    _downloads++;
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return url;
    }

    //在消息循环中调用StartCheck，计时器应答所有对话框；返回应答数、下载数、是否由更新退出结束循环
    private static (int answered, int downloads, bool exited) Check(string xml)
    {
        _served = xml;
        _downloads = 0;
        var form = new Form();
        var answered = 0;
        var ticks = 0;
        var exited = false;
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            // ToList snapshots OpenForms, because answering a dialog closes it and changes that
            // collection; the filter skips the main form and dialogs already answered, so each
            // dialog is counted once.
            foreach (var dialog in Application.OpenForms.Cast<Form>().ToList()
                .Where(f => f != form && f.DialogResult != DialogResult.OK))
            {
                dialog.DialogResult = DialogResult.OK;
                answered++;
            }
            // 300 ticks at 100 ms ends the loop after about 30 seconds, which the later assertion
            // reports as a timeout.
            if (++ticks == 300)
                Application.ExitThread();
        };
        // BeginInvoke defers StartCheck until the message loop is running.
        form.Shown += (s, e) => form.BeginInvoke((Action)(() =>
        {
            timer.Start();
            AutoUpdater.InstalledVersion = new Version(1, 0);
            AutoUpdateHelper.StartCheck(new AutoUpdate2.AutoUpdateOptions("Test", Url + "update.xml"));
            // If the form is already disposed when StartCheck returns, the update's exit path
            // closed it.
            exited = form.IsDisposed;
            if (!exited)
                form.Close();
        }));
        Application.Run(form);
        timer.Dispose();
        Assert.True(ticks < 300, "超时");
        return (answered, _downloads, exited);
    }

    private static string Xml(string md5) => "<UpdateInfo><Version>2.0.0.0</Version><Url>" + Url +
        "setup.exe</Url><Content>新版本</Content><Md5>" + md5 + "</Md5></UpdateInfo>";

    public AutoUpdateHelperTests()
    {
        // The new directory is named by a GUID, so tests never share a "version" file.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
    }

    [Fact]
    public void UpdateWritesVersionAndRecheckOffersNothing()
    {
        // The spaces around the hash check that surrounding whitespace is tolerated; the expected
        // result is one prompt, one download and an exit.
        var xml = Xml($" {Md5} ");
        Assert.Equal((1, 1, true), Check(xml));
        // The test expects "version" to hold Base64 of the xml's UTF-16 bytes, and the file itself
        // to be written as UTF-16.
        Assert.Equal(xml, Encoding.Unicode.GetString(Convert.FromBase64String(File.ReadAllText("version", Encoding.Unicode))));
        // The same version offered again should produce no dialog, no download and no exit.
        Assert.Equal((0, 0, false), Check(xml));
    }

    [Fact]
    public void WrongMd5StopsTheUpdate()
    {
        // A hash of 32 zeros cannot match, so two dialogs are expected (the prompt and the
        // checksum failure), along with one download and no exit.
        Assert.Equal((2, 1, false), Check(Xml(new string('0', 32))));
        Assert.False(File.Exists("version"));
    }

    [Fact]
    public void MalformedXmlShowsTheError()
    {
        // The xml is cut off, so the only dialog expected is the error message.
        var (answered, downloads, exited) = Check("<UpdateInfo><Version>");
        Assert.True(answered > 0);
        Assert.Equal((0, false), (downloads, exited));
        Assert.False(File.Exists("version"));
    }
}
