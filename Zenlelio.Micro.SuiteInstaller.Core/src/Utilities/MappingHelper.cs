/*
 * Resolves a file name against the folder that contains this assembly, whatever the process's
 * current directory is.
 */
using System.IO;
using System.Reflection;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities
{
    internal class MappingHelper
    {
        public static string GetFullPathInRuntimeDir(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
        }
    }
}
