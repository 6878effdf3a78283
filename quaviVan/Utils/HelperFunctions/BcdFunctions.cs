using System;

namespace quaviVan.Utils.HelperFunctions
{
    /// <summary>
    /// Conversion between DateTime and the reader's BCD date/time bytes:
    /// [0] century, [1] year, [2] month, [3] day, [4] hour, [5] minute, [6] second (one BCD byte each, e.g. 2024 -> 0x20 0x24)
    /// </summary>
    internal static class BcdFunctions
    {
        /// <summary>
        /// Number of BCD date/time bytes
        /// </summary>
        private const int DATETIME_LENGTH = 7;

        /// <summary>
        /// Converts a DateTime into the 7 BCD date/time bytes
        /// </summary>
        /// <param name="_dateTime">date and time to convert</param>
        /// <param name="_isUtc">true: the bytes hold UTC (_dateTime is converted to UTC first); false: _dateTime is taken as it is</param>
        /// <returns>century, year, month, day, hour, minute, second as BCD bytes</returns>
        internal static byte[] DateTimeToArray(DateTime _dateTime, bool _isUtc)
        {
            // The conversion happens before the fields are split, so all seven bytes describe the
            // same UTC instant. ToUniversalTime treats a DateTime of kind Unspecified as local.
            if (_isUtc)
            {
                _dateTime = _dateTime.ToUniversalTime();
            }

            // Century and year go into separate bytes, e.g. 2024 gives 20 and 24, stored as 0x20
            // and 0x24.
            return new byte[DATETIME_LENGTH]
            {
                ToBcd(_dateTime.Year / 100),
                ToBcd(_dateTime.Year % 100),
                ToBcd(_dateTime.Month),
                ToBcd(_dateTime.Day),
                ToBcd(_dateTime.Hour),
                ToBcd(_dateTime.Minute),
                ToBcd(_dateTime.Second)
            };
        }

        /// <summary>
        /// Converts the 7 BCD date/time bytes (further bytes are ignored) into a DateTime
        /// </summary>
        /// <param name="_bcdBytes">century, year, month, day, hour, minute, second as BCD bytes</param>
        /// <param name="_isUtc">true: the bytes hold UTC (DateTimeKind.Utc); false: local time (DateTimeKind.Local)</param>
        /// <returns>the date and time held in the bytes</returns>
        internal static DateTime ArrayToDateTime(byte[] _bcdBytes, bool _isUtc)
        {
            // Only bytes 0..6 are read, and fewer than 7 bytes throw IndexOutOfRangeException.
            // Digits that form no valid date make the DateTime constructor throw
            // ArgumentOutOfRangeException.
            return new DateTime(FromBcd(_bcdBytes[0]) * 100 + FromBcd(_bcdBytes[1]),
                                FromBcd(_bcdBytes[2]),
                                FromBcd(_bcdBytes[3]),
                                FromBcd(_bcdBytes[4]),
                                FromBcd(_bcdBytes[5]),
                                FromBcd(_bcdBytes[6]),
                                _isUtc ? DateTimeKind.Utc : DateTimeKind.Local);
        }

        /// <summary>
        /// Converts a value 0..99 into one BCD byte
        /// </summary>
        private static byte ToBcd(int _value)
        {
            // Tens go to the high nibble and units to the low nibble, e.g. 59 gives 0x59. This is
            // valid for 0..99.
            return (byte)(((_value / 10) << 4) | (_value % 10));
        }

        /// <summary>
        /// Converts one BCD byte into its value 0..99
        /// </summary>
        private static int FromBcd(byte _bcd)
        {
            // Inverse of ToBcd: 0x59 gives 5 * 10 + 9 = 59.
            return (_bcd >> 4) * 10 + (_bcd & 0x0F);
        }
    }
}
