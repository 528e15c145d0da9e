/*
 * Event-argument and exception types plus typed bus events for the installer. Each BusEvent
 * subclass declares no members of its own: the generic ones fix the payload type, such as job
 * progress info or a task result, and those deriving from non-generic BusEvent declare no payload
 * type, so subscribers tell events apart by their class.
 */
using System.Globalization;
using Zenlelio.Micro.SuiteInstaller.Core.Service;
using Zenlelio.Micro.SuiteInstaller.Core.Tasks;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface;

public class CultureChangedEventArgs : EventArgs
{
    /// <summary>
    /// Stores the culture it is given; nothing here checks it for null.
    /// </summary>
    public CultureChangedEventArgs(CultureInfo culture)
    {
        Culture = culture;
    }

    public CultureInfo Culture { get; }
}

public class PrivilegeException : Exception
{
    public PrivilegeException(string message)
        : base(message)
    {
    }
}

public class JobProgressEvent : BusEvent<JobProgressInfo>
{
}

public class JobCompletionEvent : BusEvent<Job.JobResult>
{
}
public class PostInstallationJobCompletionEvent : BusEvent
{
}

public class TaskProgressEvent : BusEvent<TaskProgressInfo>
{
}

public class TaskCompletionEvent : BusEvent<TaskResult>
{
}

public class TreeNodeCheckedEvent : BusEvent<TreeNodeVm>
{
}

public class DataModelChangedEvent : BusEvent<DataModelEventArgs>
{
}

public class SelfUpdateRequiredEvent : BusEvent
{
}

public class SelfUpdatePostponedEvent : BusEvent
{
}

public class DongleChangedEvent : BusEvent
{
}

public class LicensesChangedEvent : BusEvent
{
}

public class MisadexPrerequisitesInstallationCompletionEvent : BusEvent
{
}
