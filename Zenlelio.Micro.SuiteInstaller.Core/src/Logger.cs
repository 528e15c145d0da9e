using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Zenlelio.Micro.SuiteInstaller.Core;

public class Logger : ILog
{
    private readonly log4net.ILog innerLogger;
    private readonly GdprObfuscator obfuscator;

    public Logger(Type type)
    {
        this.OwnerType = type;
        this.innerLogger = log4net.LogManager.GetLogger(type);
        this.obfuscator = new GdprObfuscator(System.Environment.UserName);
    }

    public Type OwnerType
    {
        get;
    }

    [DebuggerStepThrough]
    public void Debug(object message, [CallerMemberName] string memberName = "")
    {
        // The compiler fills in memberName with the caller's name, so a call from Install writes
        // "Install:" followed by the message.
        this.innerLogger.Debug($"{memberName}:{message}");
    }

    [DebuggerStepThrough]
    public void Info(object message, Exception? exception = null)
    {
        object logMessage = this.EnsureGdprCompliance(message);
        Exception? exceptionWithoutUserData = this.RemoveUserDataFromException(exception);

        this.innerLogger.Info(logMessage, exceptionWithoutUserData);
    }

    [DebuggerStepThrough]
    public void Warn(object message, Exception? exception = null)
    {
        object logMessage = this.EnsureGdprCompliance(message);
        Exception? exceptionWithoutUserData = this.RemoveUserDataFromException(exception);

        this.innerLogger.Warn(logMessage, exceptionWithoutUserData);
    }

    [DebuggerStepThrough]
    public void Error(object message, Exception? exception = null)
    {
        object logMessage = this.EnsureGdprCompliance(message);
        Exception? exceptionWithoutUserData = this.RemoveUserDataFromException(exception);

        this.innerLogger.Error(logMessage, exceptionWithoutUserData);
    }

    [DebuggerStepThrough]
    public void Exception(Exception ex, [CallerMemberName] string memberName = "")
    {
        Exception exceptionWithoutUserData = this.RemoveUserDataFromException(ex);

        // The message names the calling member, for example "Install: Exception caught", and is
        // followed by the masked copy of the exception.
        this.innerLogger.Error(memberName + ": Exception caught", exceptionWithoutUserData);
    }

    private Exception? RemoveUserDataFromException(Exception? exception)
    {
        Exception? removedUserData = null;
        // A null exception stays null, so log4net receives no exception at all.
        if (exception != null)
        {
            removedUserData = new Exception((string)this.EnsureGdprCompliance(exception));
        }

        return removedUserData;
    }

    private object EnsureGdprCompliance(object log)
    {
        switch (log)
        {
            case string logString:
                return this.obfuscator.ObfuscateOsUserNameFromPathsInLogMessage(logString);
            case Exception exception:
                return this.obfuscator.ObfuscateOsUserNameFromPaths(exception);
            default:
                return log;
        }
    }
}
