/*
 * Maps a SensorPhysicalSizes value to its label prefix from SymbolStrings. For acceleration it
 * uses an index to choose the axis label.
 */
using System;

namespace quaviVan.Utils.TELID
{
    class SymbolsFunctions
    {
    
        internal static string GetSymbolFromPhysicalSize(SensorPhysicalSizes _size, int _index = 0)
		{
			switch (_size)
			{
				case SensorPhysicalSizes.IO:
					return SymbolStrings.IO;

				case SensorPhysicalSizes.Temperature:
					return SymbolStrings.Temperature;

				case SensorPhysicalSizes.RelativeHumidity:
					return SymbolStrings.Humidity;

				// Water content, current, charge, force and torque have no label and throw
				// ArgumentException instead of returning a string.
				case SensorPhysicalSizes.WaterContent:
					throw new ArgumentException("Not implemented!");

				case SensorPhysicalSizes.AirPressure:
					return SymbolStrings.Pressure;

				case SensorPhysicalSizes.ElecVoltage:
					return SymbolStrings.Voltage;

				case SensorPhysicalSizes.ElecCurrent:
					throw new ArgumentException("Not implemented!");

				case SensorPhysicalSizes.ElecCharge:
					throw new ArgumentException("Not implemented!");

				case SensorPhysicalSizes.ElecResistance:
					return SymbolStrings.Resistance;

				case SensorPhysicalSizes.Acceleration:
					// _index picks the axis: 0 gives x, 1 gives y and 2 gives z. Any other index
					// breaks out and falls through to the empty string at the end.
					switch (_index)
							{
							case 0:
								return SymbolStrings.xAxis;
							case 1:
								return SymbolStrings.yAxis;
							case 2:
								return SymbolStrings.zAxis;
							default:
								break;
							}
					break;

				case SensorPhysicalSizes.Inclination:
					// Inclination gets no label text.
					return "";

				case SensorPhysicalSizes.LightIntensity:
					return SymbolStrings.Illuminance;

				case SensorPhysicalSizes.UVindex:
					return SymbolStrings.UVindex;

				case SensorPhysicalSizes.Force:
				case SensorPhysicalSizes.Torque:
					throw new ArgumentException("Not implemented!");

				case SensorPhysicalSizes.Weight:
					return SymbolStrings.Weight;

				case SensorPhysicalSizes.RMS:
					return SymbolStrings.AverageValue;
			}
					
			// Reached by acceleration with an index outside 0 to 2, and by any value not listed
			// above.
			return "";
		}
	}
}
