using System;

namespace quaviVan.Utils.HelperFunctions
{
    /// <summary>
    /// Helper functions for double values.
    /// </summary>
    public static class DoubleFunctions
    {
        /// <summary>
        /// Rounds a pressure value (mbar) to a number of decimals that depends on its size:
        /// below 10 to 3 decimals, below 100 to 2 decimals, otherwise to 1 decimal.
        /// </summary>
        /// <param name="_value_mbar">pressure in mbar</param>
        /// <returns>the rounded pressure in mbar</returns>
        internal static double RoundAuto_Pressure_mbar(double _value_mbar)
        {
            // Abs lets negative values use the same limits. This keeps about four significant
            // digits: 9.87654 gives 9.877, 98.7654 gives 98.77, 987.654 gives 987.7. Math.Round
            // rounds midpoints to even.
            if (Math.Abs(_value_mbar) < 10)
            {
                return Math.Round(_value_mbar, 3);
            }
            if (Math.Abs(_value_mbar) < 100)
            {
                return Math.Round(_value_mbar, 2);
            }
            return Math.Round(_value_mbar, 1);
        }
    }
}
