/*
 * Attaches a message text to an enum field; GetErrorDescription reads it as a format string for
 * the error arguments.
 */
using System;


namespace Zenlelio.Licensing.EnforcementNet.Exceptions
{
    [AttributeUsage(AttributeTargets.Field)]
    internal class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description)
        {
            Description = description;
        }


        public string Description { get; }
    }
}
