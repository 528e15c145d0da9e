/*
 * Defines the two appearance choices, passed on to the provider as text.
 */
namespace Zenlelio.WelleBex.Extended.ThemeManagement
{
    public enum ThemeAppearance
    {
        Dark,
        Light
    }
}
