/*
 * Chooses a data template that draws a status icon for a progress item. The static constructor
 * loads the icon styles once from a resource dictionary in the styles assembly and caches them in
 * fields. Each SelectTemplate call builds a fresh template: a ContentControl with the chosen style
 * and a fixed width of 16. Items that are not ProgressItemVm, and states without a case, get null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;


namespace Zenlelio.Micro.SuiteInstaller.Core.Converters;

public class ProgressStateImageSelector : DataTemplateSelector
{
    private static readonly DataTemplate busyIndicatorTemplate;
    private static readonly Style check;
    private static readonly Style queued;
    private static readonly Style error;
    private static readonly Style reboot;
    private static readonly Style cancelled;

    static ProgressStateImageSelector()
    {
        // Loading happens in the static constructor, so a bad URI or dictionary makes the first
        // use of the type throw a TypeInitializationException.
        var uri = new Uri("pack://application:,,,/Zenlelio.Micro.SuiteInstaller.Styles;component/Resources/Icons/Icons.xaml", UriKind.Absolute);
        var dictionary = new ResourceDictionary { Source = uri };

        check = (Style) dictionary["EwiIconCheck"];
        queued = (Style) dictionary["Icon.Queued"];
        error = (Style) dictionary["EwiIconError"];
        reboot = (Style) dictionary["Icon.RebootRequired"];
        cancelled = (Style) dictionary["Icon.Cancelled"];

        busyIndicatorTemplate = CreateBusyTemplate();
    }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is ProgressItemVm progressItem)
        {
            switch (progressItem.ProgressState)
            {
                case ProgressState.NotStarted:
                    return CreateIconTemplate(queued);
                // InProgress falls through to Finished, so both states show the check icon.
                case ProgressState.InProgress:
                case ProgressState.Finished:
                    return CreateIconTemplate(check);
                case ProgressState.Error:
                    return CreateIconTemplate(error);
                case ProgressState.RebootRequired:
                    return CreateIconTemplate(reboot);
                case ProgressState.Cancelled:
                    return CreateIconTemplate(cancelled);
                // ContinueInstallationAfterReboot shares the cancelled icon.
                case ProgressState.ContinueInstallationAfterReboot:
                    return CreateIconTemplate(cancelled);
            }
        }

        // Null here means this selector supplies no template for the item.
        return null;
    }

    /// <summary>
    /// A new factory and template are created on every call, so templates are never shared between
    /// items.
    /// </summary>
    private static DataTemplate CreateIconTemplate(Style style)
    {
        FrameworkElementFactory controlTemplate = new FrameworkElementFactory(typeof(ContentControl));
        controlTemplate.SetValue(FrameworkElement.StyleProperty, style);
        controlTemplate.SetValue(FrameworkElement.WidthProperty, 16.0);

        DataTemplate result = new DataTemplate { DataType = typeof(ContentControl), VisualTree = controlTemplate };
        return result;
    }

    /// <summary>
    /// Builds a template for BusyIndicator whose visual tree is only a ContentPresenter, so the
    /// item's content is shown directly.
    /// </summary>
    private static DataTemplate CreateBusyTemplate()
    {
        FrameworkElementFactory controlTemplate = new FrameworkElementFactory(typeof(ContentPresenter));
        DataTemplate result = new DataTemplate { DataType = typeof(BusyIndicator), VisualTree = controlTemplate };
        return result;
    }
}
