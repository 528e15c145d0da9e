using System;
using Zenlelio.Licensing.ActivationLibrary.FlexNetCommon;

namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// Raised by the library for activation failures; Error is set only by the constructor that
    /// takes an ActivationError.
    /// </summary>
    public class ActivationLibraryException : ApplicationException
    {
        /// <summary>
        /// Gets the error class exactly if <see cref="ActivationLibraryException" /> was thrown my <see cref="ZenlelioFnpActivationService" />.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public ActivationError Error { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationLibraryException"/> class.
        /// </summary>
        public ActivationLibraryException()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationLibraryException"/> class.
        /// </summary>
        /// <param name="error"></param>
        public ActivationLibraryException(ActivationError error) : base($"{CommonLibrary.GetDescriptionForEnum(error.majorError)}\n{CommonLibrary.GetDescriptionForEnum(error.systemErrorNo)}")
        {
            // The message has already been built from the major error and the system error number,
            // each turned into text by CommonLibrary.GetDescriptionForEnum and joined by a
            // newline.
            Error = error;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationLibraryException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason(s) for the exception.</param>
        public ActivationLibraryException(string message) : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationLibraryException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public ActivationLibraryException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
