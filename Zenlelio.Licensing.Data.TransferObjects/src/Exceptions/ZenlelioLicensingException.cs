using System;
using Zenlelio.Licensing.Data.Models;

namespace Zenlelio.Licensing.Data.Exceptions
{
    /// <summary>
    /// Base exception of the licensing libraries; ErrorCode holds the formatted code ("03-0042").
    /// </summary>
    public class ZenlelioLicensingException : Exception
    {
        public ZenlelioLicensingException(String message, String errorCode, Exception innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Takes code and message from an error; the arguments fill the message's placeholders.
        /// </summary>
        public ZenlelioLicensingException(Error error, params String[] arguments)
            : this(arguments != null && arguments.Length > 0 ? String.Format(error.Message, arguments) : error.Message, error.Code)
        {
        }

        public String ErrorCode { get; }
    }
}
