using Zenlelio.Micro.SuiteInstaller.Base.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities;

public static class PathHelper
{
    #region Private fields

    private static readonly ILog logger = LoggerFactory.GetLogger();

    #endregion

    #region Public methods

    /// <summary>
    ///   Checks if the path has any registry identifier in it
    /// </summary>
    /// <param name="path">Path for the check </param>
    /// <returns> has identifier </returns>
    public static bool HasRegistryPathIdentifier(string path)
    {
        try
        {
            // Matches a "$Reg{...}" token with at least one character between the braces, taking
            // the shortest match.
            var registryIdentifier = @"\$Reg\{(.+?)\}";
            var match = System.Text.RegularExpressions.Regex.Match(path, registryIdentifier);
            return match.Success;
        }
        catch (Exception ex)
        {
            // Any regex failure, such as a null path, is logged and treated as no identifier.
            logger.Error("Exception occurred when checking if path has regisry identifier: " + path + ex.Message);
        }

        return false;
    }

    #endregion
}
