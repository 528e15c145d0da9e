/*
 * Tells whether a value equals any of the given ones using Equals; an empty criteria list gives
 * false.
 */
using System;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    public static class EnumExtension
    {
        public static bool In<T>(this T value, params T[] criteria) where T : struct, IConvertible
        {
            foreach (T element in criteria)
            {
                if (value.Equals(element))
                    return true;
            }
            return false;
        }
    }
}
