namespace Zenlelio.Micro.SuiteInstaller.Core.Tasks;

/// <summary>
/// A step run once before the jobs of an install; Id names it when the application state is
/// saved and read back.
/// </summary>
public abstract class ActionBase
{
    protected ActionBase(string id, string description)
    {
        Id = id;
        Description = description;
    }

    public string Id { get; }

    public string Description { get; }

    /// <summary>
    /// Runs the action; false when it failed.
    /// </summary>
    public abstract bool Execute();
}
