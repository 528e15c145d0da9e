using System.Reflection;
using Zenlelio.Micro.SuiteInstaller.Core.Resources.Constants;

namespace Zenlelio.Micro.SuiteInstaller.Core.Resources;

/// <summary>
/// Binary files embedded in this assembly.
/// </summary>
public static class BinaryResources
{
    /// <summary>
    /// The licence agreement (EULA.pdf) as its bytes.
    /// </summary>
    public static byte[] SoftwareLicenseAgreement
    {
        get
        {
            using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EulaConstants.EulaResourceName)
                                  ?? throw new InvalidOperationException($"Embedded resource '{EulaConstants.EulaResourceName}' not found");
            using var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }
    }
}
