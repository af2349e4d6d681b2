using System;
using System.Diagnostics;
using System.IO;

namespace Zenlefen.Patcher.Tests
{
    /// <summary>
    /// A folder of the test's own holding the built program, which also serves as TEMP; runs
    /// Patcher.exe under Mono as a user does.
    /// </summary>
    public class PatcherRun : IDisposable
    {
        // The dispatch server's build folder holds it beside Patcher.exe and the service stand-in.
        public static readonly string BuildDir = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..",
            "stubs", "DispatchServer", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48");

        public readonly string Dir = Directory.CreateTempSubdirectory("patcher").FullName;

        public PatcherRun()
        {
            foreach (string file in Directory.GetFiles(BuildDir))
            {
                File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            }
        }

        public string ServiceFile
        {
            get { return Path.Combine(Dir, "HiPatchService.service"); }
        }

        public string Log
        {
            get { return File.ReadAllText(Path.Combine(Dir, "ZenleFenUpdateInstallLog.txt")); }
        }

        public Process Start(string exe, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(Dir, exe));
            foreach (string arg in args) info.ArgumentList.Add(arg);
            info.Environment["TEMP"] = Dir;
            info.Environment["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        public int Run(params string[] args)
        {
            using Process p = Start("Patcher.exe", args);
            p.WaitForExit();
            return p.ExitCode;
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
