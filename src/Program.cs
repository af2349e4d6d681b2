/*
 * Runs as a command-line helper that treats each argument as a command. The commands report an
 * install or uninstall to a dispatch server, replace the patcher's files while its Windows service
 * is stopped, or restart that service. Main runs the commands in argument order and returns 0, or
 * logs the first exception and returns -1. The update stops the service, backs up the destination,
 * copies the new files with retries and starts the service again. It reports progress to another
 * process through files in a temp directory, and every step appends to a log in the TEMP folder.
 */
using System;
using System.IO;
using System.Threading;
using Zenlefen.Network;
using Zenlefen.ProdUpdateServer.Common;
using Zenlefen.Utilities;
using System.ServiceProcess;

namespace Zenlefen.Patcher
{
	public static class Program
	{
        public static bool Cancelled = false;

        [STAThread]
        static int Main(string[] args)
        {
            Log(" ");
            string msg = "INSTALL HELP START: ";
            foreach (string s in args) msg = msg + "(" + s + ") ";
            Log(msg);
            try
            {
                foreach (string command in args)
                {
                    // For example "updatepatcher=C:\new|D:\app|C:\tmp" splits into four tokens:
                    // the verb, source, destination and temp directory. The verb is matched
                    // case-insensitively.
                    string[] tokens = command.Split('=', '|');
                    switch (tokens[0].ToLower())
                    {
                        case "reportinstall":
                            TellDispatcherAboutInstall(true);
                            break;
                        case "reportuninstall":
                            TellDispatcherAboutInstall(false);
                            break;
                        case "updatepatcher":
                            UpdatePatcher(tokens);
                            break;
                        case "restart":
                            RestartService();
                            break;
                        default:
                            // An unknown verb stops processing here: commands before it have
                            // already run, later ones are skipped, and Main returns -1.
                            throw new ArgumentException("Bad command " + tokens[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Swallows every exception so that a logging failure can never abort an update. Each entry
        /// is prefixed with the local time.
        /// </summary>
        public static void Log(string msg)
        {
            try
            {
                string tempDir = Environment.GetEnvironmentVariable("TEMP");
                File.AppendAllText(tempDir + "\\" + "ZenleFenUpdateInstallLog.txt", DateTime.Now.ToString() + ": " + msg + Environment.NewLine);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Leaves the percentage as the file's only content. The old file is deleted first because
        /// AppendAllText would otherwise add to it. Up to five attempts 200 ms apart; after that it
        /// gives up silently.
        /// </summary>
        private static void SetUpdateProgress(string tempDir, int pct)
        {
            string progFile = Path.Combine(tempDir, "HRUPPROG.TXT");
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    if (File.Exists(progFile)) File.Delete(progFile);
                    File.AppendAllText(progFile, pct.ToString());
                    return;
                }
                catch 
                {
                    Thread.Sleep(200); 
                }
            }
            
        }

        /// <summary>
        /// Creates the marker file whose presence tells the progress display to close. An existing
        /// marker is left as is, and there are up to five attempts 200 ms apart.
        /// </summary>
        private static void KillUpdateProgressWindow(string tempDir)
        {
            string killFile = Path.Combine(tempDir, "HRUPPROG.DIE.NOW");
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    if (!File.Exists(killFile)) File.AppendAllText(killFile, "XXX");
                    return;
                }
                catch 
                {
                    Thread.Sleep(200);
                }

            }            
        }

        /// <summary>
        /// Makes one attempt each to stop and start. A failure throws, which Main turns into a
        /// return of -1.
        /// </summary>
        static void RestartService()
        {
            if (!StopService()) throw new Exception("Failed to stop service for restart");
            System.Threading.Thread.Sleep(500);
            if (!StartService()) throw new Exception("Failed to start service for restart");
            System.Threading.Thread.Sleep(500);
        }

		/// <summary>
		/// tokens[1] is the source folder and tokens[2] the destination. The optional tokens[3] is
		/// the temp folder for progress files and backups, and defaults to the current directory.
		/// </summary>
		static void UpdatePatcher(string[] tokens)
		{
            Log("Update patcher start (10-22-12)");
			string srcDir = tokens[1];
			// The literal matches a colon followed by two backslashes, so "C:" followed by a
			// doubled backslash becomes a single one.
			if (srcDir.Contains(":\\\\")) srcDir = srcDir.Replace(":\\\\",":\\");
			string dstDir = tokens[2];
            // Normalises drive-root destinations: "D:" and "D:" followed by a quote both become
            // "D:\", and a four-character value ending in a backslash loses that last character.
            if (dstDir.Length == 2 && dstDir[1] == ':') dstDir += "\\";
            else if (dstDir.Length == 3 && dstDir[2] == '"') dstDir = dstDir.Substring(0, 2) + "\\";
            else if (dstDir.Length == 4 && dstDir[3] == '\\') dstDir = dstDir.Substring(0, 3);
            string tempDir = ".";
            if (tokens.Length >= 4) tempDir = tokens[3];
            Log("Temp Dir = " + tempDir);
		    SetUpdateProgress (tempDir, 0);
            bool servStopped = false;
            // Up to ten attempts with no pause besides StopService's own 10-second wait. An
            // exception counts as a failed attempt.
            for (int retry = 0; retry < 10; retry++)
            {
                try
                {
                    servStopped = StopService();
                    if (servStopped) break;
                }
                catch { }
            }
            // Progress is written before the failure check, and the kill marker closes the display
            // before throwing.
            SetUpdateProgress(tempDir, 35);
            if (!servStopped)
            {
                KillUpdateProgressWindow(tempDir);
                throw new Exception("Failed to stop service for update");
            }

            // Back up the old files, in case the copy fails 
            bool backedup = false;
            string BackupDir = null;
            string BackupSkinsDir = null;
            try
            {
                // Naming the backup after the tick count gives repeated runs in the same temp
                // folder separate backup folders. Only top-level files of the destination and of
                // its skins folder are saved.
                BackupDir = Path.Combine(tempDir, Environment.TickCount.ToString());
                BackupSkinsDir = Path.Combine(BackupDir, "skins");
                Log("Backup directory to " + BackupDir);
                ZenlefenUtils.CreateDirectoryClean(BackupDir);
                ZenlefenUtils.CreateDirectoryClean(BackupSkinsDir);
                ZenlefenUtils.CopyTopLevelFilesOnly(dstDir, BackupDir);
                ZenlefenUtils.CopyTopLevelFilesOnly(Path.Combine(dstDir, "skins"), BackupSkinsDir);
                backedup = true;
            }
            catch (Exception ex)
            {
                // A failed backup is not fatal, but backedup stays false, so no restore will be
                // tried later.
                Log("Error in making backup: " + ex);
                backedup = false;
                // hold on, maybe the copy will work anyway
            }

            Log("Copy directory from " + srcDir);
            Log("Copy directory to " + dstDir);
            bool cpok = false;
            // Waits grow linearly: 1 s after the first failure, 2 s after the second, and so on.
            // Ten failures sleep 55 s in total, including a sleep after the last attempt.
            for (int retry = 1; retry <= 10; retry++)
            {
                try
                {
                    ZenlefenUtils.RecursiveDirCopyNotClean(srcDir, dstDir);
                    cpok = true;
                    break;
                }
                catch (Exception ex)
                {
                    Log("Error in copying: " + ex);
                    cpok = false;
                    
                    Thread.Sleep(retry * 1000);
                }
            }
            // Restores only when every copy attempt failed and the backup finished. Restore errors
            // are logged, not thrown.
            if ((!cpok) && backedup && BackupDir != null)
            {
                Log("Restore backup");
                try
                {
                    ZenlefenUtils.RecursiveDirCopyNoFail(BackupDir, dstDir);
                }
                catch (Exception ex)
                {
                    Log("Error in restore backup: " + ex);
                }
            }
            try
            {
                // The backup is removed in every outcome, including after a restore, and errors
                // here are ignored.
                ZenlefenUtils.DeleteDirectoryTree(BackupDir);
            }
            catch { }

            SetUpdateProgress(tempDir, 70);
            bool servStarted = false;
            // The service is started even after a failed copy, so it runs on the old or restored
            // files. The service check comes first, so if both steps fail the service message is
            // the one thrown.
            for (int retry = 0; retry < 10; retry++)
            {
                try
                {
                    servStarted = StartService();
                    if (servStarted) break;
                }
                catch { }
            }
            if (!servStarted)
            {
                KillUpdateProgressWindow(tempDir);
                throw new Exception("Failed to restart service for update");
            }
            if (!cpok)
            {
                KillUpdateProgressWindow(tempDir);
                throw new Exception("Failed to copy files for update");
            }

            Log("Patcher self-update is complete!");
		    SetUpdateProgress(tempDir, 100);
            // Leaves 100 in the progress file for a second before the kill marker is created.
            Thread.Sleep(1000);
            KillUpdateProgressWindow(tempDir);
		}

		static void Launch(string program)
		{
            // Removes every double quote so a quoted path is passed to ProcessStartInfo as a bare
            // file name.
            program = program.Replace("\"", "");
			Log("Launching " + program);
			System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo(program);
			System.Diagnostics.Process.Start(ps);
		}

		/// <summary>
		/// Waits up to 10 seconds for Running. Exceptions from Start or WaitForStatus reach the
		/// caller, and the finally block still closes the controller.
		/// </summary>
		static bool StartService()
		{
			Log("Start service");
            ServiceController sc = new ServiceController("HiPatchService");
            try
            {
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                ServiceControllerStatus scs = sc.Status;
                Log("Service status = " + scs.ToString());
                return scs == ServiceControllerStatus.Running;
            }
            finally
            {
                sc.Close();
            }
       }

		/// <summary>
		/// Returns true at once if the service is already stopped. Any exception, including a wait
		/// timeout, is reported as false instead of thrown.
		/// </summary>
		static bool StopService()
		{
            ServiceController sc = null;
            try
            {
                Log("Stop service");
                sc = new ServiceController("HiPatchService");
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    Log("Service already stopped");
                    sc.Close();
                    return true;
                }
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                ServiceControllerStatus scs = sc.Status;
                sc.Close();
                Log("Service status = " + scs.ToString());
                return scs == ServiceControllerStatus.Stopped;
            }
            catch
            {
                if (sc != null) sc.Close();
                return false;
            }
		}

		/// <summary>
		/// Errors are only logged, never thrown, so Main still returns 0 after a failed report.
		/// </summary>
		private static void TellDispatcherAboutInstall(bool newInstall)
		{

			DispatchRemotingClient client = null;
			string configFile = HiPatchService.ApplicationConfigFile;
			try
			{
                string dispatchServer = null;
				// Uses the first of MasterServer0 to MasterServer9 that has a value. If none has
				// one, dispatchServer stays null.
				for (int i = 0; i < 10; i++)
				{
					dispatchServer = ZenlefenConfigSettings.ReadSetting(configFile, "MasterServer" + i);
					if (dispatchServer != null) break;
				}

				string guidStr = ZenlefenConfigSettings.ReadSetting(configFile, "InstallID");
				Guid myGUID;
				// On first use, generates an install ID and saves it, so later install and
				// uninstall reports carry the same ID.
				if (guidStr == null)
				{
					myGUID = Guid.NewGuid();
					ZenlefenConfigSettings.WriteSetting(configFile, "InstallID", myGUID.ToString());
				}
				else
				{
					myGUID = new Guid(guidStr);
				}

				// int.Parse throws if InstallSource is missing or not a number, which ends the
				// report through the catch below.
				int source = int.Parse(ZenlefenConfigSettings.ReadSetting(configFile, "InstallSource"));
				client = DispatchRemotingClient.Connect(dispatchServer, 0, null);
                if (client != null)
                {
                    // An install report sends the source plus 300. An uninstall sends only the
                    // install ID.
                    if (newInstall)
                        client.API.RegisterInstall(myGUID, source + 300);
                    else
                        client.API.RegisterUnInstall(myGUID);
                    client.Dispose();
                }
			}
			catch(Exception ex)
			{
				Log("TellDispatcherAboutInstall Fail: "+ex.ToString());
				if(client!=null) client.Dispose();
			}										
		}

	}
}
