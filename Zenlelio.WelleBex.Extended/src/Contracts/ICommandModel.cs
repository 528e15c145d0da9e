/*
 * Read-only command description with icon, text, tooltip and two flags; CommandModel adds setters.
 */
using System.Windows.Input;

namespace Zenlelio.WelleBex.Extended.Contracts
{
    public interface ICommandModel
    {
        ICommand? Command { get; }

        string? Icon { get; }

        string? Text { get; }

        string? ToolTip { get; }

        bool IsSelected { get; }

        bool UseIconColor { get; }
    }
}
