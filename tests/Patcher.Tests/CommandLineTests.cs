/*
 * Runs Patcher.exe as its own process through PatcherRun and checks how it treats its command
 * words. An unknown word ends the run with exit code 255 before any later command runs. The
 * restart command sets a stopped service to Running.
 */
using System.IO;
using Xunit;

namespace Zenlefen.Patcher.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void BadCommandEndsTheRunBeforeTheNextCommand()
        {
            using PatcherRun run = new PatcherRun();
            File.WriteAllText(run.ServiceFile, "Stopped");
            Assert.Equal(255, run.Run("bogus", "restart"));
            Assert.Contains("Bad command bogus", run.Log);
            Assert.Equal("Stopped", File.ReadAllText(run.ServiceFile));
        }

        [Fact]
        public void RestartStartsAStoppedService()
        {
            using PatcherRun run = new PatcherRun();
            File.WriteAllText(run.ServiceFile, "Stopped");
            Assert.Equal(0, run.Run("restart"));
            Assert.Equal("Running", File.ReadAllText(run.ServiceFile));
        }
    }
}
