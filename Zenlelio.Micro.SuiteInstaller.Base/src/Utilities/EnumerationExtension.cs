/*
 * Adds cancellation checks to enumeration: WithCancellation counts the source and yields elements
 * by index, checking the token before counting and before each element, and Where filters that
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    public static class EnumerationExtension
    {
        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate, CancellationToken? cancellationToken)
            => source.WithCancellation(cancellationToken).Where(predicate);

        public static IEnumerable<T> WithCancellation<T>(this IEnumerable<T> source, CancellationToken? cancellationToken)
        {
            // As an iterator, this check runs when enumeration starts, not at the call.
            cancellationToken?.ThrowIfCancellationRequested();
            int cnt = source.Count();
            for (int i = 0; i < cnt; ++i)
            {
                cancellationToken?.ThrowIfCancellationRequested();
                yield return source.ElementAt(i);
            }
        }
    }
}
