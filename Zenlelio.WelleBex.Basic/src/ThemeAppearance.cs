namespace Zenlelio.WelleBex.Basic.ThemeManagement
{
    /// <summary>
    /// Describes formalized appearance themes supported by WelleBex.
    /// </summary>
    public enum ThemeAppearance { Dark, Light }
}
