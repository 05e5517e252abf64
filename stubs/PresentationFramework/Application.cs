// WPF 的替身：Mono 没有 WPF，这里只有 AutoUpdateHelper 退出时用到的 System.Windows.Application。
// 没有 WPF 程序在运行，所以 Current 总是 null。
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; }

        public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;

        public void Shutdown()
        {
            Environment.Exit(0);
        }
    }
}
