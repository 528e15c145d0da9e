/*
 * Steps a BufferSize to its successor in the enum's value order, caching the value list on first
 * use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Licensing.EnforcementNet.Exceptions;

namespace Zenlelio.Licensing.EnforcementNet.ManagedContainer
{
    internal static class BufferSizeExtensions
    {
        private static List<BufferSize> _BufferSizes;

        private static List<BufferSize> BufferSizes => _BufferSizes ?? (_BufferSizes = GetBufferSizes());

        internal static BufferSize GetNextValue(this BufferSize size)
        {
            // An undefined value gives IndexOf -1, so index 0 returns the first size.
            var index = BufferSizes.IndexOf(size) + 1;

            // The last size has no successor, so asking for one throws.
            if (index >= BufferSizes.Count)
            {
                throw new ZenlelioLicensingEnforcementNetException(ErrorIds.InvalidBufferSize);
            }

            return BufferSizes[index];
        }

        private static List<BufferSize> GetBufferSizes()
        {
            return Enum.GetValues(typeof(BufferSize)).Cast<BufferSize>().ToList();
        }
    }
}
