/*
 * Gives the path of HiPatchService.exe.config in the running program's base folder.
 */
using System;
using System.IO;

namespace Zenlefen.Patcher
{
    public static class HiPatchService
    {
        public static string ApplicationConfigFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HiPatchService.exe.config"); }
        }
    }
}
