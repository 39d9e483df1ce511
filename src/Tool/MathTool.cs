/*
 * Percentage, kilobyte and clamping helpers.
 */
using System;
using System.Linq;

namespace PublishingManager5.Tool
{
    public class MathTool
    {
        public static decimal PercentCompleted(int processed, int toProcess)
        {
            if (toProcess == 0)
                return 0;

            decimal decprocessed = processed;
            decimal dectoProcess = toProcess;

            // Rounds to two places and then clamps, so 1 of 3 gives 33.33, 5 of 4 gives 125
            // clamped to 100, and a zero total returns 0.
            decimal Percent = Math.Round((decprocessed * 100 / dectoProcess), 2);
            return ConstrainRange(Percent, 0, 100);
        }

        public static string ToKB(int bytes)
        {
            // Integer division truncates, so 1536 bytes show as "1"; n0 adds group separators.
            return string.Format("{0:n0}", bytes / 1024);
        }

        /// <summary>
        /// Applies Min and then Max, so if low exceeds high the result is low.
        /// </summary>
        public static int ConstrainRange(int value, int low, int high)
        {
            value = Math.Min(value, high);
            return Math.Max(value, low);
        }
        public static decimal ConstrainRange(decimal value, decimal low, decimal high)
        {
            value = Math.Min(value, high);
            return Math.Max(value, low);
        }

    }
}
