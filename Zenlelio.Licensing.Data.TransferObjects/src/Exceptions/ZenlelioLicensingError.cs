using Zenlelio.Licensing.Data.Models;

namespace Zenlelio.Licensing.Data.Exceptions
{
    /// <summary>
    /// Errors the licensing libraries raise themselves, for ZenlelioLicensingException(Error, ...).
    /// </summary>
    public static class ZenlelioLicensingError
    {
        /// <summary>
        /// Arguments: the value, then the parameter name.
        /// </summary>
        public static readonly Error GENERAL_PARAMETER_INVALID = new Error
        {
            Code = "01-0001",
            Message = "The value '{0}' of parameter '{1}' is invalid.",
        };
    }
}
