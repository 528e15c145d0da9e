using System;

namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// Exception class for all exceptions that happens during the parsing of fulfillment responses.
    /// </summary>
    public class FnpException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FnpException"/> class.
        /// </summary>
        public FnpException(string flexnetErrorCode, string message) : base(message)
        {
            FlexnetErrorCode = flexnetErrorCode;
        }

        /// <summary>
        /// Caught flexnet-server-core api  error code.
        /// </summary>
        public string FlexnetErrorCode { get; }
    }
}
