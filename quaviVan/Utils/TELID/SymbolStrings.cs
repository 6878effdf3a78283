/*
 * Holds the label prefixes, such as "T = " or "x = ", that SymbolsFunctions places before a
 * reading of each physical quantity. The fields are static but not readonly, so they can be
 * reassigned.
 */
using System;

namespace quaviVan.Utils.TELID
{
    struct SymbolStrings
    {
		public static string Temperature = "T = ";
		public static string Resistance = "R = ";
		public static string Voltage = "V = ";
		public static string Pressure = "p = ";
		public static string Humidity = "RH = ";
		public static string IO = "I/O: ";
		public static string HumState = "RH Index = ";
		public static string xAxis = "x = ";
		public static string yAxis = "y = ";
		public static string zAxis = "z = ";
		public static string AverageValue = "rms = ";
		public static string Weight = "m = ";
		public static string Illuminance = "Ev = ";
		public static string UVindex = "UVI = ";
    }
}
