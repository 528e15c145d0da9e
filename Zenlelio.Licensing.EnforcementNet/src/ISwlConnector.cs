namespace Zenlelio.Licensing.EnforcementNet;

/// <summary>
/// The connector to the licence enforcement library and the licence service, as
/// LicensingLibrary.Builder hands it out (implemented by SwlConnector).
/// </summary>
public interface ISwlConnector
{
}
