/*
 * Holds one static flag that any code in the process may read or set.
 */
using System;

namespace quaviVan.Utils
{
    public class GlobalParameters
    {
        public static Boolean MyD_CustomModeEnabled;
    }
}
