using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class UnInstallUITests
    {
        [Fact]
        public void UninstallRunsTheApplicationsUninstallRoutineAndGoesOn()
        {
            // Mono's installutil loads the [RunInstaller] class and raises its BeforeUninstall; it
            // runs in the folder that holds UnInstallUI.dll and MODALIZERPLUS/.
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Assert.True(File.Exists(Path.Combine(folder, "MODALIZERPLUS", "MODALIZERPLUS.exe")));
            ProcessStartInfo start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe /u UnInstallUI.dll")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process installutil = Process.Start(start))
            {
                // When the program can't be started, a MessageBox waits for the user.
                bool finished = installutil.WaitForExit(60000);
                if (!finished)
                    installutil.Kill();
                Assert.True(finished, "installutil did not finish");
                string output = installutil.StandardOutput.ReadToEnd();
                Assert.Equal(0, installutil.ExitCode);
                Assert.Contains("MODALIZERPLUS: uninstall routine ran", output);
                Assert.Contains("OnAfterUninstall", output);
            }
        }
    }
}
