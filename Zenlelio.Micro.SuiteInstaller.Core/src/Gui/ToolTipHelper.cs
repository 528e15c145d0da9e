using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Zenlelio.Micro.SuiteInstaller.Core.Gui;

/// <summary>
/// Shows a short-lived tooltip on a control, for example to confirm a copy to the clipboard.
/// </summary>
public static class ToolTipHelper
{
    private static readonly TimeSpan ShowDuration = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Opens a tooltip with the text on the sender when it is an element, and closes it after two
    /// seconds; any other sender is ignored.
    /// </summary>
    public static void ShowToolTip(object sender, string text)
    {
        if (sender is not FrameworkElement element)
        {
            return;
        }

        var toolTip = new ToolTip
        {
            Content = text,
            PlacementTarget = element,
            StaysOpen = false,
            IsOpen = true
        };

        var timer = new DispatcherTimer { Interval = ShowDuration };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            toolTip.IsOpen = false;
        };
        timer.Start();
    }
}
