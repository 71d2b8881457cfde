/*
 * Clamps a double into [min, max] by applying Max and then Min, so 5.0.Clamp(0, 3) gives 3.
 */
using System;

namespace Dravoto.SelteNor.Lib
{
    public static class DoubleExtensions
    {
        public static double Clamp(this double self, double min, double max)
        {
            return Math.Min(max, Math.Max(self, min));
        }
    }
}
