/*
 * Mutable implementation of ICommandModel, holding a command with its icon, text, tooltip and the
 * selection and icon-color flags for binding.
 */
using System.Windows.Input;

namespace Zenlelio.WelleBex.Extended.Contracts
{
    public class CommandModel : ICommandModel
    {
        public ICommand? Command { get; set; }

        public string? Icon { get; set; }

        public string? Text { get; set; }

        public string? ToolTip { get; set; }

        public bool IsSelected { get; set; }

        public bool UseIconColor { get; set; }
    }
}
