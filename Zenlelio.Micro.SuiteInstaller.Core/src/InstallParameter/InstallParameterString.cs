/*
 * String parameter view model with an optional file picker. The constructor takes its validator
 * from InstallParameterLibrary and its default from the library's computed default when there is
 * one, else from the data model. A non-empty dialog filter shows the browse button, whose command
 * opens a Windows Forms file dialog; the chosen path goes through the Value setter, raising change
 * notification and refreshing the saved-value flag.
 */
using System.Windows;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;
using System.Windows.Input;
using System.Windows.Forms;

namespace Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;

public class InstallParameterString : InstallParameterBase
{
    private string openFileDialogFilter;
    private readonly string defaultStringValue;
    private string stringValue;

    public InstallParameterString(Zenlelio.Micro.SuiteInstaller.Core.DataModels.InstallParameterDataModel installParameterDataModel) : base(
        installParameterDataModel)
    {
        openFileDialogFilter = installParameterDataModel.OpenFileDialogFilter;
        var validationMethod = InstallParameterLibrary.GetValidationMethod(installParameterDataModel);
        if (validationMethod != null)
        {
            ActualValidationMethod = validationMethod;
        }
        var defaultValue = InstallParameterLibrary.GetDefaultValue(installParameterDataModel);
        if (defaultValue != null)
        {
            defaultStringValue = (string)defaultValue;
            // Writes the fields directly, bypassing the Value setter, so this replaces the value
            // the base constructor set without raising change notification or refreshing the
            // saved-value flag.
            stringValue = (string)defaultValue;
        }
        else
        {
            defaultStringValue = (string)installParameterDataModel.DefaultValue;
            stringValue = (string)installParameterDataModel.DefaultValue;
        }
    }

    public ICommand SpecifyFilePathCommand
    {
        // Each read builds a new RelayCommand; the command parameter is ignored.
        get => new RelayCommand((_) =>
        {
            SpecifyFilePath();
        });
    }

    /// <summary>
    /// Collapsed when the filter is null or empty.
    /// </summary>
    public Visibility OpenFileDialogVisibility => string.IsNullOrEmpty(openFileDialogFilter) ? Visibility.Collapsed : Visibility.Visible;

    public override object DefaultValue
    {
        get => defaultStringValue;
    }

    public override object Value
    {
        get => stringValue;
        set
        {
            // A non-string value throws InvalidCastException.
            stringValue = (string)value;
            RaisePropertiesChanged(nameof(Value));

            UpdateIsAppliedInPreviousProductVersionIconVisibility(ValueAsString);
        }
    }

    private void SpecifyFilePath()
    {
        var openFileDialog = new OpenFileDialog();
        openFileDialog.Filter = openFileDialogFilter;
        // Cancelling the dialog leaves Value unchanged.
        if (openFileDialog.ShowDialog() == DialogResult.OK)
        {
            Value = openFileDialog.FileName;
        }
    }
}
