/*
 * Returns an ILog for a given Type argument.
 */
using System;

namespace Zenlelio.Micro.SuiteInstaller.Core
{
    public interface ILoggingService
    {
        ILog GetLogger(Type type);
    }
}
