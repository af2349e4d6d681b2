/*
 * Runs reportinstall and then reportuninstall against a DispatchServer process started beside
 * Patcher.exe, then reads what that server printed. The first test checks that both reports carry
 * the same install ID and that this ID is saved as InstallID in HiPatchService.exe.config. The
 * second test checks that reportinstall still exits 0 and logs a failure when no server is
 * listening.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Zenlefen.Patcher.Tests
{
    public class ReportInstallTests
    {
        [Fact]
        public void InstallAndUninstallReportTheSameSavedId()
        {
            using PatcherRun run = new PatcherRun();
            string config = Path.Combine(run.Dir, "HiPatchService.exe.config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"MasterServer2\" value=\"localhost\" />"
                + "<add key=\"InstallSource\" value=\"5\" /></appSettings></configuration>");
            using Process server = run.Start("DispatchServer.exe");
            // Reading this first line waits until the server is listening, so the reports aren't
            // sent too early.
            Assert.StartsWith("Dispatch server listening", server.StandardOutput.ReadLine());
            Assert.Equal(0, run.Run("reportinstall"));
            Assert.Equal(0, run.Run("reportuninstall"));
            server.Kill();
            // Killing the server ends its output, so ReadToEnd returns; the ID is the second
            // space-separated word of a line such as "RegisterInstall <id> 305".
            string[] lines = server.StandardOutput.ReadToEnd().Split(Environment.NewLine);
            string id = lines[0].Split(' ')[1];
            Assert.Equal("RegisterInstall " + id + " 305", lines[0]);
            Assert.Equal("RegisterUnInstall " + id, lines[1]);
            Assert.Contains("key=\"InstallID\" value=\"" + id + "\"", File.ReadAllText(config));
        }

        [Fact]
        public void InstallWithNoServerStillSucceeds()
        {
            using PatcherRun run = new PatcherRun();
            Assert.Equal(0, run.Run("reportinstall"));
            Assert.Contains("TellDispatcherAboutInstall Fail", run.Log);
        }
    }
}
