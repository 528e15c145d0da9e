using System.Text.Json;
using Zenlelio.Licensing.Data.Constants;
using Zenlelio.Licensing.Data.Exceptions;
using Zenlelio.Licensing.Data.TransferObjects;
using Zenlelio.Licensing.EnforcementNet;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;
using Zenlelio.Licensing.EnforcementNet.SignedMessages;

namespace Zenlelio.Tests.Licensing002;

/// <summary>
/// The native licence enforcement library is not on this machine: connecting fails, and a
/// signed message is never handed out without its native signature check.
/// </summary>
public class ConnectorAndSignedMessageTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("licensing002").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void SwlConnector_WithoutNativeLibrary_FailsInItsSignatureCheck()
    {
        LogMessageDelegate noLog = _ => { };

        // The form Core's ThalesLicenseProvider.Initialize uses; it catches the failure and refuses.
        Assert.Throws<DllNotFoundException>(() => new SwlConnector(noLog, noLog, noLog, SwlEnvironment.HASP, "no-net;licence-host", null));
    }

    [Fact]
    public void SignedMessageFile_WrittenAndRead_IsRefusedUntilTheSignatureIsChecked()
    {
        var file = Path.Combine(folder, "activation.json");
        var message = new SignedMessage
        {
            Data = """{"item":"ACT-1"}""",
            DataType = nameof(ActivationResponseV2),
            Signature = [7, 8, 9],
            SignatureVersion = "1",
            Version = "LE.Net/1.0",
        };
        File.WriteAllText(file, message.Serialize());

        var read = JsonSerializer.Deserialize<SignedMessage>(File.ReadAllText(file), JsonConstants.JsonSerializerOptions)!;
        Assert.Equal(message.Data, read.Data);
        Assert.Equal(message.Signature, read.Signature);
        // The type matches, so the native signature check is reached, and it cannot run here.
        Assert.Throws<DllNotFoundException>(() => SignedMessageFile.Deserialize<ActivationResponseV2>(file));

        // A file of another type is refused before any signature check.
        var e = Assert.Throws<ZenlelioLicensingException>(() => SignedMessageFile.Deserialize<UpgradeResponse>(file));
        Assert.Equal("Wrong Data Type of the SignedMessage", e.Message);
    }

    [Fact]
    public void SignedMessageFile_HoldingNull_IsRefused()
    {
        var file = Path.Combine(folder, "empty.json");
        File.WriteAllText(file, "null");

        var e = Assert.Throws<ZenlelioLicensingException>(() => SignedMessageFile.Deserialize<ActivationResponseV2>(file));
        Assert.Equal("Deserialization failed!", e.Message);
    }
}
