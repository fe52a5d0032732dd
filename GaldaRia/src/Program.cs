using System;
using System.Configuration;
using System.Windows.Forms;

namespace GaldaRia
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // The settings file may point the update check elsewhere, such as a version file on
            // this machine; without the keys the built-in addresses stay.
            var versionUrl = ConfigurationManager.AppSettings["VersionUrl"];
            if (!string.IsNullOrEmpty(versionUrl))
            {
                Updater.VersionUrl = versionUrl;
            }
            var executableUrl = ConfigurationManager.AppSettings["ExecutableUrl"];
            if (!string.IsNullOrEmpty(executableUrl))
            {
                Updater.ExecutableUrl = executableUrl;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
