using System;

namespace Zenlelio.WelleBex.Extended.Internal
{
    /// <summary>
    /// Compares doubles with a tolerance that grows with their magnitude, so values that differ
    /// only by rounding (such as tick positions built from repeated additions) count as equal.
    /// </summary>
    internal static class DoubleUtilitySlim
    {
        /// <summary>
        /// The smallest relative difference between two doubles (machine epsilon).
        /// </summary>
        private const double Epsilon = 2.2204460492503131e-016;

        public static bool AreClose(double value1, double value2)
        {
            // Also covers equal infinities, whose difference is NaN.
            if (value1 == value2)
            {
                return true;
            }

            double tolerance = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Epsilon;
            double delta = value1 - value2;
            return -tolerance < delta && tolerance > delta;
        }

        public static bool GreaterThan(double value1, double value2)
        {
            return value1 > value2 && !AreClose(value1, value2);
        }

        public static bool GreaterThanOrClose(double value1, double value2)
        {
            return value1 > value2 || AreClose(value1, value2);
        }

        public static bool LessThan(double value1, double value2)
        {
            return value1 < value2 && !AreClose(value1, value2);
        }
    }
}
