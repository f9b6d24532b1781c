/*
 * Builds a lookup of time values: zero, then each product 2^a * b * 0.25 for a from 0 to 12 and b
 * from 1 to 15, every value kept once.
 */
namespace FS20MST2.Utils
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The fs 20 utils.
    /// </summary>
    public static class FS20Utils
    {
        /// <summary>
        /// The get possible times.
        /// </summary>
        /// <returns>The get possible times</returns>
        public static double[] GetPossibleTimes()
        {
            var possibleTimes = new List<double>();
            possibleTimes.Add(0);
            for (int a = 0; a <= 12; a++)
            {
                for (int b = 1; b <= 15; b++)
                {
                    // Example: a=1, b=3 gives 1.5, already added at a=0, b=6, so it is skipped;
                    // the largest is 4096*15*0.25 = 15360.
                    double tempValue = Math.Pow(2, a) * b * 0.25;
                    if (!possibleTimes.Contains(tempValue))
                    {
                        possibleTimes.Add(tempValue);
                    }
                }
            }

            return possibleTimes.ToArray();
        }
    }
}
