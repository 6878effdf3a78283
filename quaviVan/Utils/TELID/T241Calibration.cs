/*
 * Holds six integer calibration coefficients decoded from a byte block. The parameterless
 * constructor leaves all six at zero.
 */
using System;

namespace quaviVan.Utils.TELID
{
	class T241Calibration
	{
		internal int C1 { get; private set; }
		internal int C2 { get; private set; }
		internal int C3 { get; private set; }
		internal int C4 { get; private set; }
		internal int C5 { get; private set; }
		internal int C6 { get; private set; }

		internal T241Calibration()
		{
			C1 = 0;
			C2 = 0;
			C3 = 0;
			C4 = 0;
			C5 = 0;
			C6 = 0;
		}

		internal T241Calibration(byte[] _inData)
		{
			// Only the first 14 bytes are read: a marker byte, a selector byte, then six
			// big-endian 16-bit values. Any extra bytes are ignored.
			if (_inData.Length < 14)
			{
				throw new Exception("Not enough calibration bytes");
			}

			if (_inData[0] != 0x04)
			{
				throw new Exception("Error in calibration bytes");
			}

			// Only selector 0x00 or 0x80 is accepted, and both decode the same way. For example,
			// bytes 0x01 0x2C give C1 = 1 * 256 + 44 = 300, so each value falls in 0 to 65535.
			switch (_inData[1])
			{
				case 0x00:
				case 0x80:
					{
						C1 = (_inData[2] & 0xFF) * 256 + (_inData[3] & 0xFF);
						C2 = (_inData[4] & 0xFF) * 256 + (_inData[5] & 0xFF);
						C3 = (_inData[6] & 0xFF) * 256 + (_inData[7] & 0xFF);
						C4 = (_inData[8] & 0xFF) * 256 + (_inData[9] & 0xFF);
						C5 = (_inData[10] & 0xFF) * 256 + (_inData[11] & 0xFF);
						C6 = (_inData[12] & 0xFF) * 256 + (_inData[13] & 0xFF);
					}
					break;

				default:
					throw new Exception("Error in calibration bytes (Phy-Size");
			}
		}
	}
}
