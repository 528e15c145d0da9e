/*
 * A XAML markup extension that yields a localized string. When the service locator has a
 * container, it returns a one-way binding to the localize manager's indexer keyed by Id, so the
 * text can follow the manager's change notifications. Otherwise it returns fixed text, DefaultText
 * or else Id.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Gui;

[MarkupExtensionReturnType(typeof(string))]
[ContentProperty("ResourceIdentifierKey")]
public class LocExtension : MarkupExtension
{
    public LocExtension()
    {
    }

    public LocExtension(string id)
        : this()
    {
        Id = id;
    }

    public LocExtension(string id, string defaultText)
    {
        Id = id;
        DefaultText = defaultText;
    }

    [ConstructorArgument("id")]
    public string Id { get; }

    [ConstructorArgument("defaultText")]
    public string DefaultText { get; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        if(ServiceLocator.IsContainerSet)
        {
            ILocalizeManager localizeManager = ServiceLocator.GetInstance<ILocalizeManager>();
            // The path is an indexer path, e.g. Id "Title" becomes "[Title]", read from the
            // resolved localize manager.
            Binding binding = new Binding
            {
                Mode = BindingMode.OneWay,
                Path = new System.Windows.PropertyPath("[" + Id + "]"),
                Source = localizeManager
            };

            return binding.ProvideValue(serviceProvider);
        }

        // Without a container the returned string is fixed and never updates; a null DefaultText
        // falls back to the raw Id.
        return DefaultText ?? Id;
    }
}
