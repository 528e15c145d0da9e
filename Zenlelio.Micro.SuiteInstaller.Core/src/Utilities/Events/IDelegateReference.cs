using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events
{
    /// <summary>
    /// Class to reference a delegate
    /// </summary>
    public interface IDelegateReference
    {
        /// <summary>
        /// The target <see cref="Delegate"/> as a <see cref="Delegate"/> Object.
        /// </summary>
        Delegate Target { get; }               
    }
}
