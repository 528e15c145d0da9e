/*
 * Abstract view-model base for one installer parameter, wrapping its data model. Subclasses
 * override Value and DefaultValue with typed storage and may set ActualValidationMethod. Validate
 * runs that method on a given value or the current Value, stores the outcome in IsValid and raises
 * property change. UpdateIsAppliedInPreviousProductVersionIconVisibility compares a candidate
 * string with SavedValue to flag a value matching the previous install.
 */
using System.ComponentModel;
using System.IO.Abstractions;
using Zenlelio.Micro.SuiteInstaller.Core;
using Zenlelio.Micro.SuiteInstaller.Base;
using Zenlelio.Micro.SuiteInstaller.Base.Enums;
using Zenlelio.Micro.SuiteInstaller.Core.DataModels;
using Zenlelio.Micro.SuiteInstaller.Core.Gui;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.ViewModels;

namespace Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;

public abstract class InstallParameterBase : ViewModelBase
{
    private static readonly ILog logger = LoggerFactory.GetLogger();

    /// <summary>
    /// Value is assigned through the virtual setter, so a subclass setter runs here before the
    /// subclass constructor body; SavedValue is still null at that point, so the previous-version
    /// flag comes out false.
    /// </summary>
    protected InstallParameterBase(InstallParameterDataModel installParameterDataModel)
    {
        InstallParameterDataModel = installParameterDataModel;
        // Starts valid until Validate is first called.
        IsValid = true;
        DefaultValue = installParameterDataModel.DefaultValue;

        if (installParameterDataModel.DefaultValue != null)
        {
            Value = installParameterDataModel.DefaultValue;
        }
    }

    public InstallParameterDataModel InstallParameterDataModel { get; }
    public bool IsValid { get; private set; }
    public bool IsEnabled { get; set; } = true;
    public bool IsSavedValueInvalid { get; set; }
    public bool IsAppliedInPreviousProductVersion { get; set; }

    public virtual object DefaultValue { get; set; }
    public virtual object Value { get; set; }
    public virtual object SavedValue { get; set; }
    public virtual string ValueAsString => Value?.ToString();

    protected Func<object, bool> ActualValidationMethod { get; set; }

    public bool Validate(object value_to_validate = null)
    {
        // A null argument falls back to Value, so null cannot be validated on its own; it always
        // means the current value.
        value_to_validate ??= Value;

        // No validation method means every value is accepted.
        if (ActualValidationMethod == null)
        {
            IsValid = true;
        }
        else
        {
            IsValid = ActualValidationMethod(value_to_validate);
        }

        RaisePropertiesChanged();
        return IsValid;
    }

    protected void UpdateIsAppliedInPreviousProductVersionIconVisibility(string selectedValue)
    {
        try
        {
            // Case-insensitive match, e.g. "C:\App" against a saved "c:\app" sets the flag; a null
            // on either side clears it.
            if (selectedValue != null && SavedValue != null && string.Equals(selectedValue, SavedValue.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                IsAppliedInPreviousProductVersion = true;
            }
            else
            {
                IsAppliedInPreviousProductVersion = false;
            }

            RaisePropertiesChanged();
        }
        catch (Exception ex)
        {
            logger.Error("Exception occurred while updating IsAppliedInPreviousProductVersion icon visibility.", ex);
        }
    }
}
