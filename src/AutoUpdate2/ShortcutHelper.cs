/*
 * Creates or overwrites a Windows .lnk file through the late-bound WScript.Shell COM object,
 * setting target, arguments and working directory, and setting the icon only when one is given.
 */
using System;

namespace AutoUpdate2
{
    public class ShortcutHelper
    {
        public static void CreateShortcut(string lnkFilePath, string targetPath, string workingDirectory, string iconLocation = null, string args = "")
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic shortcut = shell.CreateShortcut(lnkFilePath);
            shortcut.TargetPath = targetPath;
            shortcut.Arguments = args;
            shortcut.WorkingDirectory = workingDirectory;
            if (iconLocation != null)
                shortcut.IconLocation = iconLocation;
            shortcut.Save();
        }
    }
}
