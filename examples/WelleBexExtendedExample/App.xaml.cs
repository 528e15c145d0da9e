using System.Windows;
using Zenlelio.WelleBex.Basic.ThemeManagement;
using Zenlelio.WelleBex.Extended.Contracts;
using Zenlelio.WelleBex.Extended.Windows;

namespace WelleBexExtendedExample;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // The theme goes into the application's resources before any control is built: the
        // progress bar looks up its sub bar template there when it is constructed.
        ThemeManager.Instance.Appearance = ThemeAppearance.Light;

        var window = new MainWindow();
        window.Show();

        new MessageBoxWindow().ShowExtended(window, MessageBoxType.Info, 0, "WelleBex Extended", "These are the library's controls.", null, "OK", null, "Close", null, null, null, null, cancelIndex: 1);
    }
}
