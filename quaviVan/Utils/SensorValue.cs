using quaviVan.Utils.TELID;
using System;
using System.Collections.Generic;
using System.Text;

namespace quaviVan.Utils
{
    /// <summary>
    /// A single value of a sensor measurement: physical size, magnitude and unit,
    /// optionally with a descriptor (e.g. the axis of an acceleration value).
    /// </summary>
    public class SensorValue
    {
        /// <summary>
        /// Physical size the value represents.
        /// </summary>
        public SensorPhysicalSizes PhysicalSize { get; private set; }

        /// <summary>
        /// Magnitude of the value, in <see cref="Unit"/>.
        /// </summary>
        public double Magnitude { get; private set; }

        /// <summary>
        /// Unit of the value (e.g. "°C", "mbar").
        /// </summary>
        public string Unit { get; private set; }

        /// <summary>
        /// Descriptor of the value (e.g. "x = " for an axis), null if there is none.
        /// </summary>
        public string Descriptor { get; private set; }

        internal SensorValue(SensorPhysicalSizes _physicalSize, double _magnitude, string _unit, string _descriptor)
        {
            PhysicalSize = _physicalSize;
            Magnitude = _magnitude;
            Unit = _unit;
            Descriptor = _descriptor;
        }

        /// <summary>
        /// Prints descriptor, magnitude and unit.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null Descriptor formats as an empty string, so the result starts with the
            // magnitude.
            return String.Format("{0}{1} {2}", Descriptor, Magnitude, Unit);
        }

        #region T200 Raw

        /// <summary>
        /// Parses one value of a T200 raw record (two words, 8 bytes):
        /// bytes 0..3 the type identifier in ASCII ("1Y" .. "121Y", padded with '\0' or ' '),
        /// bytes 4..7 the magnitude as float.
        /// The number of the type identifier gives the unit (UnitStrings.GetUnitString(string))
        /// and the physical size: 1..9 temperature, 10 relative humidity, 11 water content,
        /// from 20 on one physical size per ten (20 air pressure .. 120 torque).
        /// </summary>
        /// <param name="_rawBytes">the 8 bytes of the value</param>
        /// <returns></returns>
        internal static SensorValue ParseFromT200Raw(List<byte> _rawBytes)
        {
            // The identifier is padded to four bytes with '\0' or ' ', so it is trimmed before its
            // number is read. "121Y" stays "121Y", and "1Y" padded with '\0' becomes "1Y".
            string typeIdent = Encoding.ASCII.GetString(_rawBytes.GetRange(0, 4).ToArray()).Trim('\0', ' ');
            // BitConverter reads the float in the byte order of the running machine.
            float magnitude = BitConverter.ToSingle(_rawBytes.GetRange(4, 4).ToArray(), 0);

            // Drops the trailing letter, so "121Y" gives 121. A non-numeric identifier throws
            // FormatException, and an empty one throws ArgumentOutOfRangeException.
            int typeNumber = Int32.Parse(typeIdent.Substring(0, typeIdent.Length - 1));
            SensorPhysicalSizes physicalSize;
            if (typeNumber < 10)
            {
                physicalSize = SensorPhysicalSizes.Temperature;
            }
            else if (typeNumber < 20)
            {
                // Relies on the enum order after RelativeHumidity. For example, 11 gives
                // RelativeHumidity + 1.
                physicalSize = SensorPhysicalSizes.RelativeHumidity + (typeNumber - 10);
            }
            else
            {
                // Integer division gives one size per ten and relies on the enum order from
                // AirPressure. For example, 35 gives 35 / 10 - 2 = 1, that is AirPressure + 1, and
                // 120 gives AirPressure + 10.
                physicalSize = SensorPhysicalSizes.AirPressure + (typeNumber / 10 - 2);
            }

            // The unit is looked up by the whole trimmed identifier, letter included.
            return new SensorValue(physicalSize, magnitude, UnitStrings.GetUnitString(typeIdent), null);
        }

        #endregion
    }
}
