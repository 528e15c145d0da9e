/*
 * Multi-option parameter view model that stores the selection as a string, exposes the data
 * model's Values dictionary as the choices and takes its validator from InstallParameterLibrary,
 * which, unless the id is EmptyTempDir, only requires a non-null selection.
 */
namespace Zenlelio.Micro.SuiteInstaller.Core.InstallParameter;

public class InstallParameterMultiOption : InstallParameterBase
{
    private readonly string defaultStringValue;
    private string stringValue;

    public InstallParameterMultiOption(Zenlelio.Micro.SuiteInstaller.Core.DataModels.InstallParameterDataModel installParameterDataModel) : base(
        installParameterDataModel)
    {
        // A non-string DefaultValue throws here, even though the next line would accept it through
        // ToString.
        defaultStringValue = (string)installParameterDataModel.DefaultValue;
        stringValue = installParameterDataModel.DefaultValue?.ToString();
        AvailableValues = installParameterDataModel.Values;

        var validationMethod = InstallParameterLibrary.GetValidationMethod(installParameterDataModel);
        if (validationMethod != null)
        {
            ActualValidationMethod = validationMethod;
        }
    }

    public Dictionary<string, string> AvailableValues { get; }

    public override object DefaultValue
    {
        get => defaultStringValue;
    }

    public override object Value
    {
        get => stringValue;
        set
        {
            // Any object is stored via ToString; null clears the selection, which then fails
            // multi-option validation.
            stringValue = value?.ToString();

            UpdateIsAppliedInPreviousProductVersionIconVisibility(ValueAsString);
        }
    }
}
