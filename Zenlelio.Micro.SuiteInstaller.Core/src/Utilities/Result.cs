namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities;

/// <summary>
///   Result of an interactive command execution.
/// </summary>
public class Result
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="Result" /> class.
    /// </summary>
    public Result(bool success, string message = null)
    {
        // Plain holder for the outcome of an interactive command; the message is stored as given.
        this.Success = success;
        this.Message = message;
    }

    #endregion

    #region Public properties

    /// <summary>
    ///   Gets or sets a value indicating whether the command succeeded.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    ///   Gets or sets the message.
    /// </summary>
    public string Message { get; set; }

    #endregion
}
