/*
 * Uses the Try pattern: for a path it returns a bool and splits the result into a command, its
 * parameters and a working directory, all passed back through out parameters.
 */
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface ICommandLineResolverService
    {
        bool TryResolveCommandLine(string path, out string command, out string commandLineParameters, out string workingDirectory);
    }
}
