/*
 * Tests Patcher.exe's updatepatcher command, whose argument joins a source folder, a destination
 * folder and a third folder with "|". Update seeds dst with an old app.dll and skins/skin.xml
 * before each run. Each test then checks the merged dst, the HRUPPROG.TXT and HRUPPROG.DIE.NOW
 * files left in the third folder, the service file and the log.
 */
using System.IO;
using Xunit;

namespace Zenlefen.Patcher.Tests
{
    public class UpdatePatcherTests
    {
        private static void Write(string file, string text)
        {
            // Creating the parent folders lets nested paths such as src/lib/deep be written in one
            // call.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        private static int Update(PatcherRun run)
        {
            Write(Path.Combine(run.Dir, "dst", "app.dll"), "old");
            Write(Path.Combine(run.Dir, "dst", "skins", "skin.xml"), "old");
            return run.Run("updatepatcher=" + Path.Combine(run.Dir, "src") + "|" + Path.Combine(run.Dir, "dst") + "|" + run.Dir);
        }

        [Fact]
        public void UpdateCopiesSourceOverDestinationAndRestartsTheService()
        {
            using PatcherRun run = new PatcherRun();
            File.WriteAllText(run.ServiceFile, "Running");
            Write(Path.Combine(run.Dir, "src", "app.dll"), "new");
            Write(Path.Combine(run.Dir, "src", "skins", "skin.xml"), "new");
            Write(Path.Combine(run.Dir, "src", "lib", "deep", "x.dll"), "x");
            // only.txt exists only in dst, so it shows that the update merges into dst instead of
            // replacing it.
            Write(Path.Combine(run.Dir, "dst", "only.txt"), "mine");
            Assert.Equal(0, Update(run));
            Assert.Equal("new", File.ReadAllText(Path.Combine(run.Dir, "dst", "app.dll")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(run.Dir, "dst", "skins", "skin.xml")));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(run.Dir, "dst", "only.txt")));
            Assert.True(File.Exists(Path.Combine(run.Dir, "dst", "lib", "deep", "x.dll")));
            Assert.Equal("100", File.ReadAllText(Path.Combine(run.Dir, "HRUPPROG.TXT")));
            Assert.True(File.Exists(Path.Combine(run.Dir, "HRUPPROG.DIE.NOW")));
            // Only src and dst remain in the run folder afterwards, so no extra folder is left
            // behind.
            Assert.Equal(2, Directory.GetDirectories(run.Dir).Length);
            Assert.Equal("Running", File.ReadAllText(run.ServiceFile));
        }

        [Fact]
        public void ServiceThatCannotStopFailsTheUpdateWithoutCopying()
        {
            using PatcherRun run = new PatcherRun();
            // No ServiceFile is written here, so stopping the service fails.
            Write(Path.Combine(run.Dir, "src", "app.dll"), "new");
            Assert.Equal(255, Update(run));
            // The progress file stops at 35 and app.dll still reads old, so nothing was copied.
            Assert.Equal("35", File.ReadAllText(Path.Combine(run.Dir, "HRUPPROG.TXT")));
            Assert.True(File.Exists(Path.Combine(run.Dir, "HRUPPROG.DIE.NOW")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(run.Dir, "dst", "app.dll")));
            Assert.Contains("Failed to stop service for update", run.Log);
        }

        [Fact]
        public void FailedCopyRestoresTheBackup()
        {
            using PatcherRun run = new PatcherRun();
            File.WriteAllText(run.ServiceFile, "Running");
            Write(Path.Combine(run.Dir, "src", "app.dll"), "new");
            // Here skin.xml is a folder in src while dst holds a file of that name, so copying
            // over dst fails partway.
            Write(Path.Combine(run.Dir, "src", "skins", "skin.xml", "inner.txt"), "a folder where dst has a file");
            Assert.Equal(255, Update(run));
            Assert.Contains("Restore backup", run.Log);
            // After the restore, app.dll reads old again and the service is back to Running.
            Assert.Equal("old", File.ReadAllText(Path.Combine(run.Dir, "dst", "app.dll")));
            Assert.Equal("Running", File.ReadAllText(run.ServiceFile));
        }
    }
}
