namespace Zenlelio.WelleBex.Basic.ThemeManagement
{
    /// <summary>
    /// Manages the theme, appearance and metric resource dictionaries merged into an owner dictionary.
    /// ThemeResourceProvider implements it; nothing calls its members through this interface.
    /// </summary>
    public interface IThemeResourceProvider
    {
    }
}
