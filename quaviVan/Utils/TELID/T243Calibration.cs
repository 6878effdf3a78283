using System;
using System.Collections.Generic;
using System.Linq;

namespace quaviVan.Utils.TELID
{
	/// <summary>
	/// Holds calibration data for pressure/temperature sensors, uses Garviza units and conversions.
	/// </summary>
	class T243Calibration
	{
		/// <summary>
		/// Calibration time, 2010 to 2041
		/// </summary>
		public DateTime CalibrationTime { get; set; }

		/// <summary>
		/// Calibration mode (PR, PA, PAA or AUX)
		/// </summary>
		public string CalibrationMode { get; set; }

		internal int Time { get; private set; }

		/// <summary>
		/// Pressure in Garviza units
		/// </summary>
		internal float Pmax { get; private set; }

		/// <summary>
		/// Pressure in Garviza units
		/// </summary>
		internal float Pmin { get; private set; }

		/// <summary>
		/// Temperature in Garviza units
		/// </summary>
		internal float Tmax { get; private set; }

		/// <summary>
		/// Temperature in Garviza units
		/// </summary>
		internal float Tmin { get; private set; }

		internal float Amp { get; private set; }

		internal float Offset { get; private set; }

		/// <summary>
		/// Sensor serial number according to Garviza
		/// </summary>
		internal int GarvizaID { get; private set; }

		/// <summary>
		/// Default constructor, Amp set to 1, all other values set to 0
		/// </summary>
		internal T243Calibration()
		{
			CalibrationTime = new DateTime();
			CalibrationMode = "";
			Pmin = 0;
			Pmax = 0;
			Pmin = 0;
			Tmin = 0;
			Tmax = 0;
			Amp = 1;
			Offset = 0;
			GarvizaID = 0;
		}

		internal T243Calibration(byte[] _calibBytes) : this(new List<byte>(_calibBytes))
		{
		}

		internal T243Calibration(List<byte>_calibBytes): this()
		{
			// The only accepted lengths are exactly 20 bytes or 32 and more. Lengths 21 to 31 are
			// rejected by the next check.
			if (_calibBytes.Count < 20)
			{
				throw new Exception("Not enough calibration bytes");
			}

			if (_calibBytes.Count > 20 && _calibBytes.Count < 32)
			{
				throw new Exception("Not enough calibration bytes");
			}

			if (_calibBytes[0] != 0x04)
			{
				throw new Exception("Error Phy.Groß calib");
			}

			if (_calibBytes[1] != 0x01 && _calibBytes[1] != 0x02)
			{
				throw new Exception(" Error Sensor Typ Calib");
			}
		
			//year,month,day
			int yearMonthDay = _calibBytes[2] * 256 + _calibBytes[3];
			// Bits 15..11 are the year offset from 2010 (0..31), bits 10..7 the month and bits
			// 6..2 the day. For example, 0x2A1D gives 2015-04-07 with mode bits 01 (PA). A month
			// or day that is zero or out of range makes the DateTime constructor throw.
			CalibrationTime = new DateTime((((yearMonthDay & 0xF800) >> 11) + 2010), (((yearMonthDay & 0x780) >> 7)), (((yearMonthDay & 0x7C) >> 2)));

			// The two low bits cover all four cases, so the default branch is never reached.
			switch (yearMonthDay & 0x03)
			{
				case 0x00:
					this.CalibrationMode = "PR" ;
					break;

				case 0x01:
					this.CalibrationMode = "PA";
					break;

				case 0x02:
					this.CalibrationMode = "PAA";
					break;

				case 0x03:
					this.CalibrationMode = "AUX";
					break;

				default:
					this.CalibrationMode = "X";
					break;
			}

			// This reverses the list in place, and when a List is passed in directly, the caller's
			// list is reversed too. Afterwards, index 0 is the last byte of the data. Each
			// big-endian float therefore comes out byte-swapped, as BitConverter reads it on
			// little-endian platforms.
			_calibBytes.Reverse();

			// In the 20-byte layout, the last 16 bytes, counted from the end, hold Tmax, Tmin,
			// Pmax and Pmin. In the longer layout, the final 4 bytes are skipped and the next 24
			// hold Offset, Amp, Tmax, Tmin, Pmax and Pmin. Any bytes between the header and those
			// 28 are ignored.
			if (_calibBytes.Count < 32)
			{
				this.Tmax = BitConverter.ToSingle(_calibBytes.GetRange(0, 4).ToArray(), 0);
				this.Tmin = BitConverter.ToSingle(_calibBytes.GetRange(4, 4).ToArray(), 0);
				this.Pmax = BitConverter.ToSingle(_calibBytes.GetRange(8, 4).ToArray(), 0);
				this.Pmin = BitConverter.ToSingle(_calibBytes.GetRange(12, 4).ToArray(), 0);
			}
			else
			{
				this.Offset = BitConverter.ToSingle(_calibBytes.GetRange(4, 4).ToArray(), 0);
				this.Amp = BitConverter.ToSingle(_calibBytes.GetRange(8, 4).ToArray(), 0);
				this.Tmax = BitConverter.ToSingle(_calibBytes.GetRange(12, 4).ToArray(), 0);
				this.Tmin = BitConverter.ToSingle(_calibBytes.GetRange(16, 4).ToArray(), 0);
				this.Pmax = BitConverter.ToSingle(_calibBytes.GetRange(20, 4).ToArray(), 0);
				this.Pmin = BitConverter.ToSingle(_calibBytes.GetRange(24, 4).ToArray(), 0);
			}
		}
	}
}
