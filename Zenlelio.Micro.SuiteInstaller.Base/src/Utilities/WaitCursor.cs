/*
 * Shows the wait cursor for an instance's lifetime by saving the current override cursor on a
 * shared stack when constructed and restoring it on Dispose, so nested instances restore cursors
 * in reverse order. Both steps run on the UI thread via Dispatcher.Invoke, and do nothing when no
 * Application exists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    public class WaitCursor : IDisposable
    {
        private static readonly Stack<Cursor> cursorStack = new Stack<Cursor>();

        public WaitCursor()
        {
            if (Application.Current != null)
                Application.Current.Dispatcher.Invoke(() =>
            {
                lock (cursorStack)
                {
                    cursorStack.Push(Mouse.OverrideCursor);
                    var newCursor = Cursors.Wait;
                    Mouse.OverrideCursor = newCursor;

                    return newCursor;
                }
            });
        }

        public void Dispose()
        {
            if (Application.Current != null)
                Application.Current.Dispatcher.Invoke(() =>
            {
                lock (cursorStack)
                {
                    // An empty stack clears the override.
                    Mouse.OverrideCursor = cursorStack.Count > 0
                        ? cursorStack.Pop()
                        : null;
                }
            });
        }
    }
}
