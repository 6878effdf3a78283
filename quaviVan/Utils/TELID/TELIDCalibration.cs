/*
 * Pairs a serial number with an untyped calibration object, so callers must cast Calibration to
 * its real type.
 */
namespace quaviVan.Utils.TELID
{
	class TELIDCalibration
	{
		internal int SerialNumber { get; private set; }

		internal object Calibration { get; private set; }

		internal TELIDCalibration(int _serNum, object _calibration)
		{
			SerialNumber = _serNum;
			Calibration = _calibration;
		}
	}
}
