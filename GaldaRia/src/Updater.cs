/*
 * Updates the running executable by comparing a remote version string with the file's own version.
 * When newer, it renames itself to an "_old" copy, downloads the new file to the original path,
 * starts it and exits. The next start deletes that copy and returns without checking versions. Any
 * error is shown in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GaldaRia
{
	public static class Updater
	{
		public static string ExecutableUrl = "https://download.vendor.example/files/OPOS/TM-T88VI/GaldaRia.exe";
		public static string VersionUrl = "https://download.vendor.example/files/OPOS/TM-T88VI/GaldaRia.Version";

		private static Version GetExecutableVersion(string pathToExe)
		{
			return new Version(FileVersionInfo.GetVersionInfo(pathToExe).FileVersion);
		}

		public static async Task Update()
		{
			try
			{
				Log.WriteLine(LogLevel.Info, "Checking for updates");
				using (WebClient wc = new WebClient())
				{
					var pathToExe = Application.ExecutablePath;
					if (pathToExe.Contains("OPOS"))
					{
						return;
					}
					// For example, C:\App\GaldaRia.exe maps to C:\App\GaldaRia_old.exe.
					var pathToExeOld = Path.GetDirectoryName(pathToExe) + "\\" + Path.GetFileNameWithoutExtension(pathToExe) + "_old" + Path.GetExtension(pathToExe);
					var availableVersion = Version.Parse(await wc.DownloadStringTaskAsync(new Uri(VersionUrl)).ConfigureAwait(false));
					var currentVersion = GetExecutableVersion(pathToExe);
					if (File.Exists(pathToExeOld))
					{
						Log.WriteLine(LogLevel.Info, "Removing old executable");
						// Tries up to three deletes, 2 seconds apart, and returns whether or not
						// one succeeds.
						for (var i = 0; i < 3; i++)
						{
							try
							{
								File.Delete(pathToExeOld);
								return;
							}
							catch (Exception)
							{
								Thread.Sleep(2000);
							}
						}
						return;
					}

					if (availableVersion > currentVersion)
					{
						// update
						Log.WriteLine(LogLevel.Info, "Newer version found, updating...");
						File.Move(pathToExe, pathToExeOld);
						try
						{
							await wc.DownloadFileTaskAsync(ExecutableUrl, pathToExe);
						}
						catch (Exception)
						{
							// A failed download puts the running version back in place.
							File.Delete(pathToExe);
							File.Move(pathToExeOld, pathToExe);
							throw;
						}
						if (File.Exists(pathToExe))
						{
							// The new process starts before this one exits, so the update takes
							// effect without user action.
							Process.Start(pathToExe);
							Environment.Exit(0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
	}

}
