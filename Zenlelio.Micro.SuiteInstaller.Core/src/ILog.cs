/*
 * Declares a logger with Info, Warn and Error levels that take an optional exception, plus Debug
 * and Exception. For Debug and Exception, the compiler fills memberName with the calling member's
 * name through CallerMemberName, so callers normally leave it out.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zenlelio.Micro.SuiteInstaller.Core
{
    public interface ILog
    {
        void Info(object message, Exception exception = null);

        void Debug(object message, [CallerMemberName] string memberName = "");

        void Warn(object message, Exception exception = null);

        void Error(object message, Exception exception = null);

        void Exception(Exception ex, [CallerMemberName] string memberName = "");
    }
}
