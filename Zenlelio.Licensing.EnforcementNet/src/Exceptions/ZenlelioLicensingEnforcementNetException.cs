/*
 * Base exception that turns an error id into a message and a code. The message is the id's
 * Description attribute used as a format string and filled with the arguments. The code splits the
 * id at 10000 into "major-minor". Other constructors take an ApiResult code and message, or copy
 * another licensing exception's message, code and inner exception.
 */
using Zenlelio.Licensing.Data.Exceptions;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

using System;
using System.IO;
using System.Reflection;

namespace Zenlelio.Licensing.EnforcementNet.Exceptions
{
    public class ZenlelioLicensingEnforcementNetException
        : ZenlelioLicensingException
    {
        public ZenlelioLicensingEnforcementNetException(ErrorIds id, Exception? innerException = null, params string[] arguments)
            : base(GetErrorDescription(id, arguments), GetErrorCode((int)id), innerException)
        {
        }


        public ZenlelioLicensingEnforcementNetException(ApiResult id, string message)
            : base(message, id.ToErrorCode())
        {
        }


        /// <summary>
        /// Copies the given exception's fields instead of wrapping it, so that exception itself is
        /// not the InnerException.
        /// </summary>
        protected internal ZenlelioLicensingEnforcementNetException(ZenlelioLicensingException innerException)
            : base(innerException.Message, innerException.ErrorCode, innerException.InnerException)
        {
        }


        /// <summary>
        /// Same split as ToErrorCodeString, so 1234 becomes "00-1234" and 150007 becomes "15-0007".
        /// </summary>
        private static string GetErrorCode(int id)
        {
            int majorNumber = id / 10000;
            int minorNumber = id % 10000;

            return $"{majorNumber:D2}-{minorNumber:D4}";
        }


        /// <summary>
        /// An id not defined in the enum, or one without a Description attribute, throws
        /// InvalidDataException from inside the constructor.
        /// </summary>
        private static string GetErrorDescription(ErrorIds id, params string[] arguments)
        {
            var enumType = id.GetType();
            string? name = Enum.GetName(enumType, id);
            if (name != null)
            {
                FieldInfo? fi = enumType.GetField(name);
                if (fi != null)
                {
                    var attr = Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute)) as DescriptionAttribute;
                    if (attr != null)
                    {
                        // With no arguments the params array is empty, not null, so the text still
                        // goes through string.Format, and a placeholder without a matching
                        // argument throws FormatException.
                        return arguments != null ? string.Format(attr.Description, arguments) : attr.Description;
                    }
                }
            }

            throw new InvalidDataException($"Invalid Error Id: {id}");
        }
    }
}
