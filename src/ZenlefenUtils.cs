/*
 * File-system helpers for replacing folders: wiping and recreating one, copying files one level
 * deep or as a whole tree, and deleting a tree. RecursiveDirCopyNotClean merges into the
 * destination, replacing same-named files and leaving other files in place. RecursiveDirCopyNoFail
 * merges the same way but catches errors for each file and each folder.
 */
using System.IO;

namespace Zenlefen.Utilities
{
    public static class ZenlefenUtils
    {
        public static void CreateDirectoryClean(string dir)
        {
            // The old folder and everything in it go first, so the new folder starts empty.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
        }

        public static void CopyTopLevelFilesOnly(string srcDir, string dstDir)
        {
            foreach (string file in Directory.GetFiles(srcDir))
            {
                // Overwrite is true, so a file with the same name in dstDir is replaced.
                File.Copy(file, Path.Combine(dstDir, Path.GetFileName(file)), true);
            }
        }

        public static void RecursiveDirCopyNotClean(string srcDir, string dstDir)
        {
            Directory.CreateDirectory(dstDir);
            CopyTopLevelFilesOnly(srcDir, dstDir);
            foreach (string dir in Directory.GetDirectories(srcDir))
            {
                RecursiveDirCopyNotClean(dir, Path.Combine(dstDir, Path.GetFileName(dir)));
            }
        }

        /// <summary>
        /// Copies like RecursiveDirCopyNotClean, but a file or folder that fails is skipped and the
        /// rest is still copied.
        /// </summary>
        public static void RecursiveDirCopyNoFail(string srcDir, string dstDir)
        {
            try
            {
                Directory.CreateDirectory(dstDir);
            }
            catch
            {
                // If dstDir can't be created, none of this subtree is copied.
                return;
            }
            foreach (string file in Directory.GetFiles(srcDir))
            {
                try
                {
                    File.Copy(file, Path.Combine(dstDir, Path.GetFileName(file)), true);
                }
                catch
                {
                }
            }
            foreach (string dir in Directory.GetDirectories(srcDir))
            {
                RecursiveDirCopyNoFail(dir, Path.Combine(dstDir, Path.GetFileName(dir)));
            }
        }

        public static void DeleteDirectoryTree(string dir)
        {
            // Deletes recursively; Directory.Delete throws if the folder does not exist.
            Directory.Delete(dir, true);
        }
    }
}
