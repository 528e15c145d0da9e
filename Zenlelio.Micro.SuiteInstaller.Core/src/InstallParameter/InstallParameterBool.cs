/*
 * Boolean parameter view model. Value holds a bool, while ValueAsString maps true to the data
 * model's StringValue and false to an empty string; that string is what gets compared with the
 * saved value.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;

public class InstallParameterBool : InstallParameterBase
{
    private readonly bool defaultBoolValue;
    private bool boolValue;

    public InstallParameterBool(InstallParameterDataModel installParameterDataModel) : base(
        installParameterDataModel)
    {
        // The data model's DefaultValue must be a boxed bool; null or another type throws here.
        defaultBoolValue = (bool)installParameterDataModel.DefaultValue;
        // StringValue is assigned only after this, so this first flag update sees a null string
        // for true and leaves the flag false.
        Value = (bool)installParameterDataModel.DefaultValue;
        StringValue = installParameterDataModel.StringValue;
    }

    public string StringValue { get; private set; }

    public override object DefaultValue
    {
        get => defaultBoolValue;
    }

    public override object Value
    {
        get => boolValue;
        set
        {
            boolValue = (bool)value;
            UpdateIsAppliedInPreviousProductVersionIconVisibility(ValueAsString);
        }
    }

    /// <summary>
    /// Example: with StringValue "1", true yields "1" and false yields "".
    /// </summary>
    public override string ValueAsString => (bool)Value ? StringValue : string.Empty;
}
