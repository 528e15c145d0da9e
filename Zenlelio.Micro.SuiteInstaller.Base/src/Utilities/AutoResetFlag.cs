/*
 * Holds a boolean that Set turns on and that disposing the returned DisposableFlag turns off, so a
 * using block keeps it true only for its scope.
 */
using System;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    public class AutoResetFlag        
    {
        public bool Value { get; private set; }

        /// <summary>
        /// Lets the flag be tested directly in conditions.
        /// </summary>
        public static implicit operator bool(AutoResetFlag flag) => flag.Value;

        public IDisposable Set()
        {
            Value = true;
            return new DisposableFlag(this);
        }
        
        public void Reset()
        {
            Value = false;
        }
    }

    public class DisposableFlag : IDisposable
    {
        private readonly AutoResetFlag parent;
        
        public DisposableFlag(AutoResetFlag parent)
        {
            this.parent = parent;
        }

        public void Dispose()
        {
            parent.Reset();
        }
    }
}
