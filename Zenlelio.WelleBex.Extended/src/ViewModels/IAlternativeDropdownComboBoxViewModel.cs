/*
 * Read-only icon and text; Icon is an untyped object.
 */
namespace Zenlelio.WelleBex.Extended.ViewModels
{
    public interface IAlternativeDropdownComboBoxViewModel
    {
        object? Icon { get; }

        string? Text { get; }
    }
}
