/*
 * Opens an empty form and, when a first argument is given, passes it as the update URL to
 * AutoUpdateHelper.StartCheck with IsCreateShortcut set.
 */
using System;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var form = new Form { Text = "Example" };
        //Mono下Shown里MessageLoop仍为false，所以延后到消息循环中检查更新
        if (args.Length > 0)
            form.Shown += (s, e) => form.BeginInvoke((Action)(() => AutoUpdateHelper.StartCheck(
                new AutoUpdate2.AutoUpdateOptions("Example", args[0]) { IsCreateShortcut = true })));
        Application.Run(form);
    }
}
