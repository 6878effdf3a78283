/*
 * Turns raw sensor answer bytes into SensorMeasurement objects, each holding a local-clock
 * timestamp and an ordered list of SensorValue items. Three internal static parsers cover
 * different answer formats. ParseFrom_Telid2xx picks a decoding by the first answer byte, then by
 * the second byte and the code bytes, and for pressure answers needs a calibration object.
 * ParseFrom_Telid200Raw splits a framed block into many measurements and spaces their timestamps
 * apart. ParseFrom_UhfReadTemperature decodes one 16-bit temperature word. The parsers fill the
 * private value list directly, and unsupported type, variant or code values end in an exception.
 */
using quaviVan.Utils.HelperFunctions;
using quaviVan.Utils.TELID;
using System;
using System.Collections.Generic;

namespace quaviVan.Utils
{
    /// <summary>
    /// A SensorMeasurement is a collection of SensorValues (one item is possible, e.g. T241).
    /// Most readings only come with one value, e.g. Temperature.
    /// If the timestamp (DateTime) is not set explicitly, the recording time is set.
    /// </summary>
    public class SensorMeasurement
    {
        /// <summary>
        /// Backing store for Values. It is readonly, so the object initializers below that write
        /// mValues = { ... } do not replace it: a collection initializer on an existing member
        /// calls Add on the list the private constructor created. Insertion order is the order
        /// callers see in Values and in ToString.
        /// </summary>
        private readonly List<SensorValue> mValues;

        /// <summary>
        /// Time of the measurement.
        /// </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Packaged SensorValues.
        /// </summary>
        public SensorValue[] Values { get => mValues.ToArray(); }

        /// <summary>
        /// Every instance gets its timestamp here from the local clock, so a measurement carries
        /// the time it was parsed, not a time taken from the sensor bytes; only
        /// ParseFrom_Telid200Raw moves it afterwards. Being private, this constructor leaves
        /// creation of empty measurements to the static parsers of this class.
        /// </summary>
        private SensorMeasurement()
        {
            Timestamp = DateTime.Now;
            mValues = new List<SensorValue>();
        }

        /// <summary>
        /// Shortcut for the one-value case: chaining to this() first sets the timestamp and creates
        /// the list, and only then is the value added.
        /// </summary>
        internal SensorMeasurement(SensorValue _value) : this()
        {
            mValues.Add(_value);
        }

        /// <summary>
        /// Prints timestamp and values with a specific seperator.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The timestamp is formatted with DateTime.ToString() and therefore follows the
            // current culture; the underscore separates it from the values.
            string s = String.Format("{0}_", Timestamp.ToString());

            // Each value is appended with a trailing bar, so two values give "<time>_<v1>|<v2>|"
            // before the trim below.
            foreach (SensorValue val in Values)
            {
                s += val.ToString() + "|";
            }
            // Only the final bar is dropped. With no values nothing ends in a bar, so the result
            // is the timestamp followed by the underscore.
            if (s.EndsWith("|"))
            {
                s = s.Substring(0, s.Length - 1);
            }
            return s;
        }

        #region TELID

        /// <summary>
        /// Adapter that returns the single measurement of ParseFrom_Telid2xx as a one-element
        /// array, the same shape ParseFrom_Telid200Raw returns; exceptions from the inner call pass
        /// through unchanged.
        /// </summary>
        internal static SensorMeasurement[] ParseFrom_Telid2xx_Array(byte _pCode, byte _vCode, byte _subvCode, byte _appCode, char _isoPc, char _isoPv, byte[] _ffAnswerData, object _telidCalibration = null)
        {
            return new SensorMeasurement[] { ParseFrom_Telid2xx(_pCode, _vCode, _subvCode, _appCode, _isoPc, _isoPv, _ffAnswerData, _telidCalibration) };
        }

        /// <summary>
        /// IMPORTANT: These two bytes are not part of a sensor answer.
        /// They are to be removed before calling this function!! 
        ///                     PC0  +  PC1
        /// </summary>
        /// <param name="_ffAnswerData"></param>
        /// <param name="_telidCalibration"></param>
        /// <returns></returns>
        internal static SensorMeasurement ParseFrom_Telid2xx(byte _pCode, byte _vCode, byte _subvCode, byte _appCode, char _isoPc, char _isoPv, byte[] _ffAnswerData, object _telidCalibration = null)
        {
            //Sensor type in case of FF answer
            byte sensorType = _ffAnswerData[0];

            //Asynchronous data or Read with less RAM?
            //isoPv = 2

            switch (sensorType)
            {
                //Digital Port
                case 0x00:
                    // Byte 0 selected this case and byte 1 is the variant; for the digital port
                    // only variant 0 is accepted. The port state sits in byte 2, so the answer
                    // must hold at least three bytes or the indexer throws
                    // IndexOutOfRangeException.
                    if (_ffAnswerData[1] != 0)
                        throw new ArgumentException("Wrong Phy. Größe. Should be 0");
                    // With _vCode 0x05 the port byte is split into two IO values, bit 0 first and
                    // bit 1 second; for example 0x02 gives 0 and 1, and higher bits are ignored.
                    // Any other _vCode yields a single IO value carrying the whole byte, so 0x02
                    // stays 2.
                    if (_vCode == 0x05)
                        return new SensorMeasurement()
                        {
                            mValues =
                            {
                                new SensorValue(SensorPhysicalSizes.IO, _ffAnswerData[2] & 0x01, "", null),
                                new SensorValue(SensorPhysicalSizes.IO, (_ffAnswerData[2] & 0x02) >> 1, "", null)
                            }
                        };
                    else
                        return new SensorMeasurement(new SensorValue(SensorPhysicalSizes.IO, _ffAnswerData[2] & 0xFF, "", null));
                //Analog Port
                case 0x01:
                    // Big-endian 16-bit raw reading from bytes 2 and 3, shared by both analog
                    // variants; for example 0x19, 0x00 gives 6400. The answer therefore needs at
                    // least four bytes.
                    ushort temp = (ushort)(((_ffAnswerData[2] & 0xFF) * 256 + (_ffAnswerData[3] & 0xFF)));
                    double value;
                    // Byte 1 chooses the conversion; only 0x00, 0x80 and 0x01 are decoded and any
                    // other value throws.
                    switch (_ffAnswerData[1] & 0xFF)
                    {
                        //D0.. Analog, D.. Digital
                        //D0-Sensor (TTL Temp Sensor)
                        case 0x00:
                        case 0x80:
                            // Variants 0x00 and 0x80 share one rule: the upper 12 bits hold the
                            // reading in steps of 0.0625. Example: 6400 >> 4 = 400, and 400 *
                            // 0.0625 = 25.0.
                            temp >>= 4;
                            // Bit 7 of byte 2 is the sign. For negatives the shifted value is cut
                            // to 11 bits and 2048 is subtracted: 0xFF, 0x00 gives 65280 >> 4 =
                            // 4080, masked to 2032, 2032 - 2048 = -16, times 0.0625 = -1.0.
                            if ((_ffAnswerData[2] & 0x80) != 0)
                            {
                                //minus
                                temp &= 0x07FF;
                                value = (temp - 2048) * 0.0625;
                            }
                            else
                            {
                                //plus
                                value = temp * 0.0625;
                            }
                            break;
                        //D1-Sensor (TTL Temp Sensor)
                        case 0x01:
                            // Variant 0x01 reads a 16-bit two's complement value, drops its low
                            // four bits and counts in steps of 0.125. The positive branch masks
                            // off the sign bit: 0x0C, 0x80 gives 3200 >> 4 = 200, times 0.125 =
                            // 25.0.
                            if ((_ffAnswerData[2] & 0x80) != 0)
                            {
                                //minus
                                temp--;
                                // Together with the decrement this negates the two's complement
                                // value; ~ promotes the ushort to int, hence the mask and the cast
                                // back. Example: 0xFF, 0xF0 is 65520, minus one is 65519, inverted
                                // is 16, shifted is 1, giving -0.125.
                                temp = (ushort)(~temp & 0xFFFF);
                                temp >>= 4;
                                value = -(temp * 0.125);
                            }
                            else
                            {
                                //plus                                
                                temp &= 0x7FFF;
                                temp >>= 4;
                                value = temp * 0.125;
                            }
                            break;
                        default:
                            throw new NotImplementedException("Wrong Sensor. Sensor not implemented.");
                    }

                    // Both analog variants end here with a single Celsius value rounded to one
                    // decimal. Math.Round with a digit count rounds midpoints to even, so an exact
                    // 0.25 becomes 0.2.
                    return new SensorMeasurement(new SensorValue(SensorPhysicalSizes.Temperature, Math.Round(value, 1), UnitStrings.GetUnitString(Units.Temp_GradCelsius), null));
                //Sensor could be incomplete/incorrect
                case 0x02:
                    // Sensor type 0x02 is rejected whatever the other bytes hold.
                    throw new ArgumentException("Wrong Phy. Größe. Not supported");
                //Temperature/Relative Humidity
                case 0x03:
                    // Humidity answers carry temperature in bytes 2-3 and humidity in bytes 4-5,
                    // both big-endian, so at least six bytes are needed. Variants 0x00 and 0x80
                    // use different formulas; any other byte 1 leaves this switch and throws below
                    // it.
                    switch (_ffAnswerData[1])
                    {
                        //D0-Sensor
                        case 0x00:
                            var ret = new SensorMeasurement();
                            temp = (ushort)(_ffAnswerData[0x04] * 256 + _ffAnswerData[0x05]);
                            // The two lowest bits of the raw humidity word are cleared before
                            // scaling; humidity is then -6 + 125 * raw / 65536, so raw 32768 gives
                            // -6 + 62.5 = 56.5.
                            temp &= 0xFFFC;
                            value = -6 + 125 * (temp / Math.Pow(2, 16));

                            // Humidity is added before temperature, so in both variants Values is
                            // ordered [RelativeHumidity, Temperature].
                            ret.mValues.Add(new SensorValue(
                                SensorPhysicalSizes.RelativeHumidity,
                                Math.Round(value, 1),
                                UnitStrings.GetUnitString(Units.RH_Percentage),
                                null));

                            temp = (ushort)(_ffAnswerData[0x02] * 256 + _ffAnswerData[0x03]);
                            temp &= 0xFFFC;
                            // Temperature is -46.85 + 175.72 * raw / 65536 after the same two-bit
                            // clearing; raw 32768 gives 87.86 - 46.85 = 41.01, rounded to 41.0.
                            value = -46.85 + 175.72 * (temp / Math.Pow(2, 16));
                            ret.mValues.Add(new SensorValue(
                                SensorPhysicalSizes.Temperature,
                                Math.Round(value, 1),
                                UnitStrings.GetUnitString(Units.Temp_GradCelsius),
                                null));
                            return ret;

                        //D1-Sensor
                        case 0x80:
                            var ret1 = new SensorMeasurement();
                            temp = (ushort)(_ffAnswerData[0x04] * 256 + _ffAnswerData[0x05]);
                            // Variant 0x80 uses the full 16 bits without masking: humidity is 100
                            // * raw / 65536, so raw 32768 gives 50.0.
                            value = 100 * (temp / Math.Pow(2, 16));

                            ret1.mValues.Add(new SensorValue(
                                SensorPhysicalSizes.RelativeHumidity,
                                Math.Round(value, 1),
                                UnitStrings.GetUnitString(Units.RH_Percentage),
                                null));

                            temp = (ushort)(_ffAnswerData[0x02] * 256 + _ffAnswerData[0x03]);
                            // Temperature for variant 0x80 is -45 + 175 * raw / 65536; raw 32768
                            // gives 87.5 - 45 = 42.5.
                            value = -45 + 175 * (temp / Math.Pow(2, 16));
                            ret1.mValues.Add(new SensorValue(
                                SensorPhysicalSizes.Temperature,
                                Math.Round(value, 1),
                                UnitStrings.GetUnitString(Units.Temp_GradCelsius),
                                null));
                            return ret1;
                    }
                    // Reached only when byte 1 is neither 0x00 nor 0x80, because both handled
                    // variants return.
                    throw new NotImplementedException("Wrong Sensor. Sensor not implemented.");
                //Atmospheric pressure with temperature
                case 0x04:
                    // Pressure answers are routed by byte 1: 0x00 and 0x80 use T241Calibration
                    // coefficients with a second-order correction, 0x01 and 0x02 use the linear
                    // T243Calibration decoding, and every other value throws.
                    switch (_ffAnswerData[1])
                    {
                        //D0
                        case 0x00:
                            //Start EEPROM constants of channel
                            if (_telidCalibration != null)
                            {
                                // The calibration arrives as object; the as cast yields null for
                                // any other type, so a wrong type and a missing inner Calibration
                                // both end in the same generic Exception. A null argument skips
                                // this block entirely and throws after it.
                                TELIDCalibration cali = (_telidCalibration as TELIDCalibration);
                                if (cali == null)
                                    throw new Exception("No calibration!");
                                if (cali.Calibration == null)
                                    throw new Exception("No calibration!");

                                // Type pattern on the inner calibration: only a T241Calibration
                                // instance is decoded here, bound to c for its coefficients C1 to
                                // C6; any other type hits the default and throws.
                                switch (cali.Calibration)
                                {
                                    case T241Calibration c:
                                        // D1 is the raw 24-bit pressure count from bytes 2-4,
                                        // big-endian; for example 0x12, 0x34, 0x56 gives 1193046.
                                        // This path reads up to byte 7, so eight answer bytes are
                                        // required.
                                        UInt32 D1 =
                                            (uint)(_ffAnswerData[0x02] * 0x10000 +
                                            _ffAnswerData[0x03] * 0x100 +
                                            _ffAnswerData[0x04]);

                                        // D2 is the raw 24-bit temperature count from bytes 5-7
                                        // minus the reference C5 * 256, computed in double and
                                        // truncated to int; it is negative when the count lies
                                        // below that reference.
                                        int D2 = (int)(
                                            (_ffAnswerData[0x05] * 0x10000 +
                                            _ffAnswerData[0x06] * 0x100 +
                                            _ffAnswerData[0x07]) -
                                            c.C5 * Math.Pow(2, 8));

                                        // dT is the temperature in hundredths of a degree, as the
                                        // later division by 100 for output shows. It starts at
                                        // 2000 (20.00 °C) when D2 is 0, the D2 * C6 / 2^23 term
                                        // shifts it, and the int cast truncates toward zero.
                                        int dT = (int)(2000 + D2 * (c.C6 / Math.Pow(2, 23)));
                                        // After the shared D1, D2 and dT, _pCode picks the
                                        // coefficient set: 0x24 is split further by _vCode, 0x2F
                                        // has one fixed set, and any other value throws
                                        // NotImplementedException.
                                        switch (_pCode)
                                        {
                                            case 0x24:
                                                switch (_vCode)
                                                {
                                                    case 0x11:
                                                        // First-order offset and sensitivity for _vCode
                                                        // 0x11: OFF = C2 * 2^17 + C4 * D2 / 2^6 and SENS =
                                                        // C1 * 2^16 + C3 * D2 / 2^7, with the D2 terms
                                                        // divided as 64-bit integers so the quotient
                                                        // truncates toward zero.
                                                        Int64 OFF = c.C2 * (long)Math.Pow(2, 17) +
                                                            (c.C4 * (long)D2) / (long)Math.Pow(2, 6);

                                                        Int64 SENS = c.C1 * (long)Math.Pow(2, 16) +
                                                            (c.C3 * (long)D2) / (long)Math.Pow(2, 7);

                                                        // These corrections stay 0 unless the
                                                        // low-temperature branch sets them, so at 20 °C and
                                                        // above this variant applies no second-order change.
                                                        int T2 = 0;
                                                        Int64 OFF2 = 0;
                                                        Int64 SENS2 = 0;

                                                        // dT / 100 is integer division, so this test holds
                                                        // for dT up to 1999 and the inner one only for dT of
                                                        // -1600 or less, since -1550 / 100 is -15. Example
                                                        // dT = 1000: T2 = D2^2 / 2^31, OFF2 = 61 * 1000000 /
                                                        // 16 = 3812500, SENS2 = 2000000.
                                                        if (dT / 100 < 20)
                                                        {
                                                            T2 = (int)(Math.Pow(D2, 2) / Math.Pow(2, 31));
                                                            OFF2 = ((long)(61 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 4))));
                                                            SENS2 = ((long)(2 * Math.Pow((dT - 2000), 2)));

                                                            if (dT / 100 < -15)
                                                            {
                                                                OFF2 += (long)(15 * (Math.Pow((dT + 1500), 2)));
                                                                SENS2 += (long)(8 * (Math.Pow((dT + 1500), 2)));
                                                            }
                                                        }

                                                        // The corrections are applied only after all three
                                                        // are computed, because OFF2 and SENS2 are derived
                                                        // from the uncorrected dT.
                                                        dT -= T2;
                                                        OFF = OFF - OFF2;
                                                        SENS = SENS - SENS2;

                                                        // Pressure count: (D1 * SENS / 2^21 - OFF) / 2^15.
                                                        // D1 * SENS is a 64-bit product, the rest runs in
                                                        // double and the int cast truncates. For this
                                                        // variant p / 100 is what is passed on as mbar.
                                                        var p = (int)((((long)D1 * SENS) / Math.Pow(2, 21) - OFF) / (Math.Pow(2, 15)));

                                                        // Two values in fixed order, pressure first.
                                                        // Pressure goes through
                                                        // DoubleFunctions.RoundAuto_Pressure_mbar;
                                                        // temperature is dT / 100 rounded to one decimal, so
                                                        // dT 2357 gives 23.6.
                                                        return new SensorMeasurement()
                                                        {
                                                            mValues =
                                                            {
                                                                new SensorValue(SensorPhysicalSizes.AirPressure, DoubleFunctions.RoundAuto_Pressure_mbar(p / 100.0), UnitStrings.GetUnitString(Units.AP_mbar),null),
                                                                new SensorValue(SensorPhysicalSizes.Temperature, Math.Round(dT / 100.0, 1),UnitStrings.GetUnitString(Units.Temp_GradCelsius),null)
                                                            }
                                                        };
                                                    // _vCode 0x21 halves the scale factors of 0x11: OFF
                                                    // uses 2^16 and D2 / 2^7, SENS uses 2^15 and D2 /
                                                    // 2^8. OFF, SENS, T2, OFF2 and SENS2 are the
                                                    // variables declared under 0x11; a switch block is
                                                    // one scope in C#, so they are reused here without
                                                    // declaration and must be assigned again, which the
                                                    // resets below do.
                                                    case 0x21:
                                                        OFF = c.C2 * (long)Math.Pow(2, 16) +
                                                            (c.C4 * (long)D2) / (long)Math.Pow(2, 7);

                                                        SENS = c.C1 * (long)Math.Pow(2, 15) +
                                                            (c.C3 * (long)D2) / (long)Math.Pow(2, 8);

                                                        T2 = 0;
                                                        OFF2 = 0;
                                                        SENS2 = 0;

                                                        if (dT / 100 < 20)
                                                        {
                                                            T2 = (int)(Math.Pow(D2, 2) / Math.Pow(2, 31));
                                                            // Below 20 °C: OFF2 = 3 * (dT - 2000)^2 and SENS2 =
                                                            // 7 * (dT - 2000)^2 / 8; below -15 °C only SENS2
                                                            // grows further, by 2 * (dT + 1500)^2.
                                                            OFF2 = ((long)(3 * Math.Pow((dT - 2000), 2)));
                                                            SENS2 = ((long)(7 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 3))));

                                                            if (dT / 100 < -15)
                                                            {
                                                                SENS2 += (long)(2 * (Math.Pow((dT + 1500), 2)));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Above 45 °C (dT of 4600 or more, again through
                                                            // integer division) only SENS2 changes, and it
                                                            // becomes negative, so subtracting it below raises
                                                            // SENS. Example dT = 4700: SENS2 = -(200^2 / 8) =
                                                            // -5000.
                                                            if (dT / 100 > 45)
                                                            {
                                                                SENS2 += -1 * (long)((Math.Pow((dT - 4500), 2) / Math.Pow(2, 3)));
                                                            }
                                                        }

                                                        dT -= T2;
                                                        OFF = OFF - OFF2;
                                                        SENS = SENS - SENS2;

                                                        // Same pressure formula as _vCode 0x11, and this
                                                        // variant also reports p / 100 as mbar.
                                                        p = (int)((((long)D1 * SENS) / Math.Pow(2, 21) - OFF) / (Math.Pow(2, 15)));

                                                        return new SensorMeasurement()
                                                        {
                                                            mValues =
                                                            {
                                                                new SensorValue(SensorPhysicalSizes.AirPressure, DoubleFunctions.RoundAuto_Pressure_mbar(p / 100.0), UnitStrings.GetUnitString(Units.AP_mbar),null),
                                                                new SensorValue(SensorPhysicalSizes.Temperature, Math.Round(dT / 100.0, 1),UnitStrings.GetUnitString(Units.Temp_GradCelsius),null)
                                                            }
                                                        };
                                                    // _vCode 0x22 keeps the scale factors of 0x21 but
                                                    // uses other correction terms and reports p / 10 as
                                                    // mbar, so its p is counted in tenths of a millibar.
                                                    case 0x22:
                                                        OFF = c.C2 * (long)Math.Pow(2, 16) +
                                                            (c.C4 * (long)D2) / (long)Math.Pow(2, 7);

                                                        SENS = c.C1 * (long)Math.Pow(2, 15) +
                                                            (c.C3 * (long)D2) / (long)Math.Pow(2, 8);

                                                        T2 = 0;
                                                        OFF2 = 0;
                                                        SENS2 = 0;

                                                        if (dT / 100 < 20)
                                                        {
                                                            // Low-temperature terms: T2 = 3 * D2^2 / 2^33, OFF2
                                                            // = 3 * (dT - 2000)^2 / 2, SENS2 = 5 * (dT - 2000)^2
                                                            // / 8, with 7 * (dT + 1500)^2 and 4 * (dT + 1500)^2
                                                            // added to OFF2 and SENS2 below -15 °C. Example dT =
                                                            // 1000: OFF2 = 1500000, SENS2 = 625000.
                                                            T2 = (int)(3 * (Math.Pow(D2, 2) / Math.Pow(2, 33)));
                                                            OFF2 = ((long)(3 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 1))));
                                                            SENS2 = ((long)(5 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 3))));

                                                            if (dT / 100 < -15)
                                                            {
                                                                OFF2 += (long)(7 * (Math.Pow((dT + 1500), 2)));
                                                                SENS2 += (long)(4 * (Math.Pow((dT + 1500), 2)));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // From 20 °C up, T2 = 7 * D2^2 / 2^37 and OFF2 = (dT
                                                            // - 2000)^2 / 16, while SENS2 keeps the 0 from its
                                                            // reset.
                                                            T2 = (int)(7 * (Math.Pow(D2, 2) / Math.Pow(2, 37)));
                                                            OFF2 = ((long)(1 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 4))));
                                                        }

                                                        dT -= T2;
                                                        OFF = OFF - OFF2;
                                                        SENS = SENS - SENS2;

                                                        p = (int)((((long)D1 * SENS) / Math.Pow(2, 21) - OFF) / (Math.Pow(2, 15)));

                                                        // The pressure passed to the rounding helper is p /
                                                        // 10 here, so p = 10132 gives 1013.2.
                                                        return new SensorMeasurement()
                                                        {
                                                            mValues =
                                                            {
                                                                new SensorValue(SensorPhysicalSizes.AirPressure, DoubleFunctions.RoundAuto_Pressure_mbar(p / 10.0), UnitStrings.GetUnitString(Units.AP_mbar),null),
                                                                new SensorValue(SensorPhysicalSizes.Temperature, Math.Round(dT / 100.0, 1),UnitStrings.GetUnitString(Units.Temp_GradCelsius),null)
                                                            }
                                                        };
                                                    // _vCode 0x23 repeats the 0x22 computation step for
                                                    // step, including the p / 10 pressure output.
                                                    case 0x23:
                                                        OFF = c.C2 * (long)Math.Pow(2, 16) +
                                                            (c.C4 * (long)D2) / (long)Math.Pow(2, 7);

                                                        SENS = c.C1 * (long)Math.Pow(2, 15) +
                                                            (c.C3 * (long)D2) / (long)Math.Pow(2, 8);

                                                        T2 = 0;
                                                        OFF2 = 0;
                                                        SENS2 = 0;

                                                        if (dT / 100 < 20)
                                                        {
                                                            T2 = (int)(3 * (Math.Pow(D2, 2) / Math.Pow(2, 33)));
                                                            OFF2 = ((long)(3 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 1))));
                                                            SENS2 = ((long)(5 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 3))));

                                                            if (dT / 100 < -15)
                                                            {
                                                                OFF2 += (long)(7 * (Math.Pow((dT + 1500), 2)));
                                                                SENS2 += (long)(4 * (Math.Pow((dT + 1500), 2)));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            T2 = (int)(7 * (Math.Pow(D2, 2) / Math.Pow(2, 37)));
                                                            OFF2 = ((long)(1 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 4))));
                                                        }

                                                        dT -= T2;
                                                        OFF = OFF - OFF2;
                                                        SENS = SENS - SENS2;

                                                        p = (int)((((long)D1 * SENS) / Math.Pow(2, 21) - OFF) / (Math.Pow(2, 15)));

                                                        return new SensorMeasurement()
                                                        {
                                                            mValues =
                                                            {
                                                                new SensorValue(SensorPhysicalSizes.AirPressure, DoubleFunctions.RoundAuto_Pressure_mbar(p / 10.0), UnitStrings.GetUnitString(Units.AP_mbar),null),
                                                                new SensorValue(SensorPhysicalSizes.Temperature, Math.Round(dT / 100.0, 1),UnitStrings.GetUnitString(Units.Temp_GradCelsius),null)
                                                            }
                                                        };

                                                    // Any other _vCode under _pCode 0x24 is rejected.
                                                    default:
                                                        throw new NotImplementedException("PC+VC not supported!");
                                                }
                                            // The braces give these declarations their own scope,
                                            // separate from the variables declared inside the
                                            // _vCode switch. The arithmetic matches _vCode 0x22
                                            // and 0x23, including p / 10 as the reported pressure.
                                            case 0x2F:
                                                {
                                                    Int64 OFF = c.C2 * (long)Math.Pow(2, 16) +
                                                        (c.C4 * (long)D2) / (long)Math.Pow(2, 7);

                                                    Int64 SENS = c.C1 * (long)Math.Pow(2, 15) +
                                                        (c.C3 * (long)D2) / (long)Math.Pow(2, 8);

                                                    int T2 = 0;
                                                    Int64 OFF2 = 0;
                                                    Int64 SENS2 = 0;

                                                    if (dT / 100 < 20)
                                                    {
                                                        T2 = (int)(3 * (Math.Pow(D2, 2) / Math.Pow(2, 33)));
                                                        OFF2 = ((long)(3 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 1))));
                                                        SENS2 = ((long)(5 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 3))));

                                                        if (dT / 100 < -15)
                                                        {
                                                            OFF2 += (long)(7 * (Math.Pow((dT + 1500), 2)));
                                                            SENS2 += (long)(4 * (Math.Pow((dT + 1500), 2)));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        T2 = (int)(7 * (Math.Pow(D2, 2) / Math.Pow(2, 37)));
                                                        OFF2 = ((long)(1 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 4))));
                                                    }

                                                    dT -= T2;
                                                    OFF = OFF - OFF2;
                                                    SENS = SENS - SENS2;

                                                    var p = (int)((((long)D1 * SENS) / Math.Pow(2, 21) - OFF) / (Math.Pow(2, 15)));


                                                    return new SensorMeasurement()
                                                    {
                                                        mValues =
                                                        {
                                                            new SensorValue(SensorPhysicalSizes.AirPressure, DoubleFunctions.RoundAuto_Pressure_mbar(p / 10.0), UnitStrings.GetUnitString(Units.AP_mbar),null),
                                                            new SensorValue(SensorPhysicalSizes.Temperature, Math.Round(dT / 100.0, 1),UnitStrings.GetUnitString(Units.Temp_GradCelsius),null)
                                                        }
                                                    };
                                                }

                                            // _pCode values other than 0x24 and 0x2F are rejected.
                                            default:
                                                throw new NotImplementedException("ProductCode not supported");
                                        }
                                    // A calibration of any type other than T241Calibration is
                                    // treated like a missing one.
                                    default:
                                        throw new Exception("No calibration!");
                                }
                            }
                            // Reached when no calibration object was passed, since every path
                            // inside the block above returns or throws.
                            throw new Exception("No calibration!");
                        //Start MS8607
                        case 0x01:
                        // Variants 0x01 and 0x02 share a linear decoding that needs a
                        // T243Calibration supplying Pmin, Pmax, Amp, Offset and Tmin.
                        case 0x02:
                            //Start EEPROM constants of channel
                            if (_telidCalibration != null)
                            {
                                TELIDCalibration cali = (_telidCalibration as TELIDCalibration);
                                if (cali == null)
                                    throw new Exception("No calibration!");
                                if (cali.Calibration == null)
                                    throw new Exception("No calibration!");

                                switch (cali.Calibration)
                                {
                                    case T243Calibration c:
                                        // The 16-bit big-endian count in bytes 2-3 maps linearly
                                        // onto Pmin..Pmax: 16384 gives Pmin and 49152 gives Pmax,
                                        // and counts outside that span extrapolate. The result is
                                        // then multiplied by Amp and shifted by Offset.
                                        double measValue = ((_ffAnswerData[2] * 256 + _ffAnswerData[3]) - 16384.0) * (c.Pmax - c.Pmin) / 32768.0 + c.Pmin;
                                        measValue = c.Amp * measValue + c.Offset;
                                        var ret = new SensorMeasurement()
                                        {
                                            mValues =
                                            {
                                                new SensorValue(SensorPhysicalSizes.AirPressure, DoubleFunctions.RoundAuto_Pressure_mbar(measValue), UnitStrings.GetUnitString(Units.AP_mbar),null)
                                            }
                                        };

                                        // Temperature uses the upper 12 bits of bytes 4-5, minus
                                        // 24, in 0.05 steps above Tmin: 0x07, 0x00 gives 1792 >> 4
                                        // = 112, and (112 - 24) * 0.05 = 4.4, plus Tmin. It is
                                        // added after the pressure, keeping the [AirPressure,
                                        // Temperature] order.
                                        measValue = (((_ffAnswerData[4] * 256 + _ffAnswerData[5]) >> 4) - 24) * 0.05 + c.Tmin;

                                        ret.mValues.Add(new SensorValue(SensorPhysicalSizes.Temperature, Math.Round(measValue, 1), UnitStrings.GetUnitString(Units.Temp_GradCelsius), null));
                                        return ret;
                                    default:
                                        throw new Exception("No calibration!");
                                }
                            }
                            throw new Exception("No calibration!");
                        //Start enotomytsgeber / LPS25
                        case 0x80:
                            //Start EEPROM constants of channel
                            if (_telidCalibration != null)
                            {
                                // Variant 0x80 repeats the calibration checks and the D1, D2, dT
                                // derivation of variant 0x00, but selects its coefficient set by
                                // the character _isoPv instead of _pCode and _vCode.
                                TELIDCalibration cali = (_telidCalibration as TELIDCalibration);
                                if (cali == null)
                                    throw new Exception("No calibration!");
                                if (cali.Calibration == null)
                                    throw new Exception("No calibration!");

                                switch (cali.Calibration)
                                {
                                    case T241Calibration c:
                                        UInt32 D1 =
                                            (uint)(_ffAnswerData[2] * 0x10000 +
                                            _ffAnswerData[3] * 0x100 +
                                            _ffAnswerData[4]);

                                        int D2 = (int)(
                                            ((_ffAnswerData[5] * 0x10000 +
                                            _ffAnswerData[6] * 0x100 +
                                            _ffAnswerData[7]) -
                                            c.C5 * Math.Pow(2, 8)));

                                        int dT = (int)(2000 + D2 * (c.C6 / (Math.Pow(2, 23))));
                                        // The default label is written first but matches only when
                                        // _isoPv is none of '0', '1' or '2'; in C# the order of
                                        // case labels does not affect matching.
                                        switch (_isoPv)
                                        {
                                            default:
                                                throw new NotImplementedException("PC+VC not supported!");
                                            //Start HISO
                                            case '0':
                                                //Start Recalculation based on PressureShield
                                                var OFF = c.C2 * (long)Math.Pow(2, 16) +
                                                          (c.C4 * (long)D2) / (long)Math.Pow(2, 7);

                                                // For _isoPv '0', OFF and SENS use the same scale
                                                // factors as _vCode 0x22. The '1'/'2' section
                                                // assigns these same variables again, since the
                                                // switch block is one scope.
                                                var SENS = c.C1 * (long)Math.Pow(2, 15) +
                                                           (c.C3 * (long)D2) / (long)Math.Pow(2, 8);

                                                // Declared without a value: each branch of the
                                                // following if assigns all three, which satisfies
                                                // definite assignment before they are subtracted.
                                                int T2;
                                                Int64 OFF2;
                                                Int64 SENS2;
                                                if (dT / 100 < 20)
                                                {
                                                    // Here the int cast applies to D2^2 / 2^33 before
                                                    // the factor 3, so truncation happens first; a
                                                    // quotient of 1.9 becomes 1 and T2 = 3. OFF2, SENS2
                                                    // and the below -15 °C terms follow _vCode 0x22.
                                                    T2 = 3 * (int)(Math.Pow(D2, 2) / Math.Pow(2, 33));
                                                    OFF2 = ((long)(3 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 1))));
                                                    SENS2 = ((long)(5 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 3))));
                                                    if (dT / 100 < -15)
                                                    {
                                                        OFF2 += (long)((7 * Math.Pow((dT + 1500), 2)));
                                                        SENS2 += (long)((4 * Math.Pow((dT + 1500), 2)));
                                                    }
                                                }
                                                else
                                                {
                                                    // At 20 °C and above, T2 = 2 * (int)(D2^2 / 2^37)
                                                    // and OFF2 = (dT - 2000)^2 / 16, with no sensitivity
                                                    // correction.
                                                    T2 = 2 * (int)(Math.Pow(D2, 2) / Math.Pow(2, 37));
                                                    OFF2 = ((long)(1 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 4))));
                                                    SENS2 = 0;
                                                }

                                                dT -= T2;
                                                OFF -= OFF2;
                                                SENS -= SENS2;

                                                // This variant divides by 2^13 instead of 2^15 and
                                                // reports P / 10 as mbar.
                                                var P = (int)((((long)D1 * SENS) / Math.Pow(2, 21) - OFF) / (Math.Pow(2, 13)));

                                                return new SensorMeasurement()
                                                {
                                                    mValues =
                                                    {
                                                        new SensorValue(SensorPhysicalSizes.AirPressure, DoubleFunctions.RoundAuto_Pressure_mbar(P / 10.0), UnitStrings.GetUnitString(Units.AP_mbar),null),
                                                        new SensorValue(SensorPhysicalSizes.Temperature, Math.Round(dT / 100.0, 1),UnitStrings.GetUnitString(Units.Temp_GradCelsius),null)
                                                    }
                                                };
                                            //Start DigiPressure2
                                            case '1':
                                            // '1' and '2' use the wider factors of _vCode 0x11
                                            // (2^17 and 2^6 for OFF, 2^16 and 2^7 for SENS) and a
                                            // single low-temperature correction without a below
                                            // -15 °C term.
                                            case '2':
                                                //Start Recalculation based on PressureShield
                                                OFF = c.C2 * (long)Math.Pow(2, 17) +
                                                     (c.C4 * (long)D2) / (long)Math.Pow(2, 6);

                                                SENS = c.C1 * (long)Math.Pow(2, 16) +
                                                           (c.C3 * (long)D2) / (long)Math.Pow(2, 7);

                                                if (dT / 100 < 20)
                                                {
                                                    // T2 = 11 * (int)(D2^2 / 2^35), OFF2 = 31 * (dT -
                                                    // 2000)^2 / 8 and SENS2 = 63 * (dT - 2000)^2 / 32;
                                                    // dT = 1000 gives OFF2 = 3875000 and SENS2 =
                                                    // 1968750.
                                                    T2 = 11 * (int)(Math.Pow(D2, 2) / Math.Pow(2, 35));
                                                    OFF2 = ((long)(31 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 3))));
                                                    SENS2 = ((long)(63 * (Math.Pow((dT - 2000), 2) / Math.Pow(2, 5))));
                                                }
                                                else
                                                {
                                                    T2 = 0;
                                                    OFF2 = 0;
                                                    SENS2 = 0;
                                                }

                                                dT -= T2;
                                                OFF -= OFF2;
                                                SENS -= SENS2;

                                                // Back to the 2^15 divisor, and the pressure is
                                                // reported as P / 100.
                                                P = (int)((((long)D1 * SENS) / Math.Pow(2, 21) - OFF) / (Math.Pow(2, 15)));

                                                return new SensorMeasurement()
                                                {
                                                    mValues =
                                                    {
                                                        new SensorValue(SensorPhysicalSizes.AirPressure, DoubleFunctions.RoundAuto_Pressure_mbar(P / 100.0), UnitStrings.GetUnitString(Units.AP_mbar),null),
                                                        new SensorValue(SensorPhysicalSizes.Temperature, Math.Round(dT / 100.0, 1),UnitStrings.GetUnitString(Units.Temp_GradCelsius),null)
                                                    }
                                                };
                                        }
                                    default:
                                        throw new Exception("No calibration!");
                                }
                            }
                            throw new Exception("No calibration!");
                        default:
                            // Pressure variants other than 0x00, 0x01, 0x02 and 0x80 throw a plain
                            // Exception.
                            throw new Exception("Not supported");
                    }
                //Strain
                case 0x05:
                    {
                        // Only variant 0 of the strain type is accepted.
                        if (_ffAnswerData[1] != 0)
                            throw new ArgumentException("Wrong Sensor. Sensor bigger than 0 not implemented");

                        //Remove first two bytes (sensor non relevant)
                        List<byte> _l = new List<byte>();
                        _l.AddRange(_ffAnswerData);
                        // Copies the answer and drops the type and variant bytes, so _l[k] is
                        // _ffAnswerData[k + 2]; the length checks below still test the full answer
                        // array.
                        _l.RemoveRange(0, 2);

                        // _pCode 0x26 is checked before _appCode and returns through its own path.
                        if (_pCode == 0x26)
                        {
                            #region 0x05 TELID200 Strain Resistance
                            //TelID 200
                            if (_ffAnswerData.Length != 30)
                                throw new Exception("Wrong length! Should be 30.");

                            // BitConverter.ToSingle interprets the four bytes in the platform's
                            // byte order, which is little-endian on common .NET targets.
                            float RT_REF = BitConverter.ToSingle((_l.GetRange(0, 4)).ToArray(), 0);
                            float R_REF = BitConverter.ToSingle((_l.GetRange(4, 4)).ToArray(), 0);

                            // Removes both floats and the four unread bytes, leaving only the
                            // 4-byte readings.
                            _l.RemoveRange(0, 12);

                            SensorMeasurement ret = new SensorMeasurement();
                            // At most four readings are taken; with the fixed 30-byte length
                            // exactly four are present, so the loop also empties the list.
                            while (_l.Count > 0)
                            {
                                if (ret != null && ret.mValues.Count >= 4)
                                    break;

                                // Each reading is a signed 32-bit big-endian integer. The + terms
                                // bind before &, so the whole sum is masked to 31 bits; if the int
                                // sum wrapped in an unchecked context because the top byte was
                                // 0x80 or higher, the mask removes that, and adding -2^31 for a
                                // set sign bit restores the value. Example FF FF FF FE: 2147483646
                                // - 2147483648 = -2.
                                double valueR;
                                Int64 signed;

                                // Check sign
                                if ((_l[0] & 0x80) == 0)
                                    signed = 0x00000000L; // Pos
                                else
                                    signed = -0x80000000L; // Neg

                                // Convert value to uint
                                valueR = _l[0] * 0x1000000 + _l[1] * 0x10000 + _l[2] * 0x100 + _l[3] & 0x7fffffff;

                                // Add signed 
                                valueR += signed;

                                // Calculate R_Strain
                                valueR = (valueR * R_REF) / (RT_REF * 1e3f - valueR);
                                // Resistance is raw * R_REF / (RT_REF * 1000 - raw), then divided
                                // by 1000 for kOhm; RT_REF 1, R_REF 1000 and raw 500 give 500000 /
                                // 500 = 1000, then 1.0.
                                valueR /= 1E3;

                                // Each reading becomes one ElecResistance value rounded to four
                                // decimals, in answer order.
                                ret.mValues.Add(new SensorValue(SensorPhysicalSizes.ElecResistance, Math.Round(valueR, 4), UnitStrings.GetUnitString(Units.ER_kOhm), null));
                                // Consuming four bytes per reading moves the next reading to index
                                // 0.
                                _l.RemoveRange(0, 4);
                            }
                            return ret;
                            #endregion
                        }

                        //update index 1 = old
                        //update index 2 = new
                        switch (_appCode)
                        {
                            //D0
                            //index 0 = maybe old
                            //index 3 = ?? StrainGE121
                            case 0x00:
                                // For _appCode 0x00 the layout depends on _subvCode: 0x01, 0x04
                                // and 0x05 carry one voltage, 0x02 and 0x03 are split further by
                                // _vCode, and any other value leaves the switch and throws.
                                switch (_subvCode)
                                {
                                    //index 1 = old
                                    case 0x01:
                                    //index 4 = new    EMG-Recorder23
                                    case 0x04:
                                    //index 5 = new BiTemp15 000010
                                    case 0x05:
                                        // Six bytes: the two header bytes plus one 4-byte signed
                                        // reading.
                                        if (_ffAnswerData.Length != 6)
                                            throw new Exception("Wrong length! Should be 6.");

                                        // The reading is decoded with the same 31-bit mask and
                                        // sign offset as the resistance readings.
                                        double valueV1;
                                        Int64 signed;

                                        // Check sign
                                        if ((_l[0] & 0x80) == 0)
                                            signed = 0x00000000L; // Pos
                                        else
                                            signed = -0x80000000L; // Neg

                                        // Convert value to uint
                                        valueV1 = _l[0] * 0x1000000 + _l[1] * 0x10000 + _l[2] * 0x100 + _l[3] & 0x7fffffff;

                                        // Add signed 
                                        valueV1 += signed;

                                        // The signed count is divided by 10^6 and rounded to three
                                        // decimals as volts; 1234567 gives 1.235.
                                        return new SensorMeasurement(new SensorValue(
                                            SensorPhysicalSizes.ElecVoltage,
                                            Math.Round(valueV1 / (1 * Math.Pow(10, 6)), 3),
                                            UnitStrings.GetUnitString(Units.EV_Volts),
                                            null));
                                    //D1 Sensor (e.g. Thermistor TCS103)  //GSR-Logger10
                                    case 0x02:
                                    //D1 Sensor (e.g. Thermistor TCS103  //StrainBIT150
                                    case 0x03:
                                        // _subvCode 0x02 and 0x03 are decoded alike and differ
                                        // only by _vCode; unknown _vCode values fall through to
                                        // the throw after this switch.
                                        switch (_vCode)
                                        {
                                            //MulCar_V4
                                            case 0x13:
                                                //index 3
                                                if (_ffAnswerData.Length != 14)
                                                    throw new Exception("Wrong length! Should be 14.");

                                                // Fourteen bytes: header, the two reference floats
                                                // in the first eight bytes of _l, then one signed
                                                // reading.
                                                float RT_REFV4 = BitConverter.ToSingle((_l.GetRange(0, 4)).ToArray(), 0);
                                                float R_REFV4 = BitConverter.ToSingle((_l.GetRange(4, 4)).ToArray(), 0);

                                                // Dropping both floats puts the reading at _l[0].
                                                _l.RemoveRange(0, 8);

                                                double valueV4;
                                                Int64 signedV4;

                                                // Check sign
                                                if ((_l[0] & 0x80) == 0)
                                                    signedV4 = 0x00000000L; // Pos
                                                else
                                                    signedV4 = -0x80000000L; // Neg

                                                // Convert value to uint
                                                valueV4 = _l[0] * 0x1000000 + _l[1] * 0x10000 + _l[2] * 0x100 + _l[3] & 0x7fffffff;

                                                // Add signed 
                                                valueV4 += signedV4;

                                                // Calculate R_Strain
                                                valueV4 = (valueV4 * R_REFV4) / (RT_REFV4 * 1e3f - valueV4);
                                                // Same resistance formula as the _pCode 0x26 path,
                                                // in kOhm after this division.
                                                valueV4 /= 1E3;

                                                // Precision falls as the value grows: below 10 three
                                                // decimals, below 100 two, otherwise one; 12.3456
                                                // becomes 12.35 and 123.456 becomes 123.5.
                                                if (valueV4 < 10)
                                                    valueV4 = Math.Round(valueV4, 3);
                                                else if (valueV4 < 100)
                                                    valueV4 = Math.Round(valueV4, 2);
                                                else
                                                    valueV4 = Math.Round(valueV4, 1);

                                                return new SensorMeasurement(new SensorValue(
                                                    SensorPhysicalSizes.ElecResistance,
                                                    valueV4,
                                                    UnitStrings.GetUnitString(Units.ER_kOhm),
                                                    null));
                                            //TELID30
                                            case 0x23:
                                                // Thirty bytes: header, three floats (RT_REFV2,
                                                // R_REFV2 and the base resistance R0) and four
                                                // readings.
                                                if (_ffAnswerData.Length != 30)
                                                    throw new Exception("Wrong length! Should be 30.");

                                                //Rt_ref - nominal Value of the build-in REF Resistor
                                                float RT_REFV2 = BitConverter.ToSingle((_l.GetRange(0, 4)).ToArray(), 0);
                                                float R_REFV2 = BitConverter.ToSingle((_l.GetRange(4, 4)).ToArray(), 0);
                                                float R0 = BitConverter.ToSingle((_l.GetRange(8, 4)).ToArray(), 0);

                                                // Removes the three floats, leaving exactly sixteen
                                                // bytes for four readings.
                                                _l.RemoveRange(0, 12);

                                                double valueV2;
                                                Int64 signedV2;

                                                // Each reading becomes one temperature; the loop
                                                // stops after four values or when the bytes run out.
                                                SensorMeasurement ret = new SensorMeasurement();
                                                while (_l.Count > 0)
                                                {
                                                    if (ret != null && ret.mValues.Count >= 4)
                                                        break;

                                                    // Check sign
                                                    if ((_l[0] & 0x80) == 0)
                                                        signedV2 = 0x00000000L; // Pos
                                                    else
                                                        signedV2 = -0x80000000L; // Neg

                                                    // Convert value to uint
                                                    valueV2 = _l[0] * 0x1000000 + _l[1] * 0x10000 + _l[2] * 0x100 + _l[3] & 0x7fffffff;

                                                    // Add signed 
                                                    valueV2 += signedV2;

                                                    // Calculate R_Strain
                                                    valueV2 = ((((valueV2 * R_REFV2) / (RT_REFV2 * 1e3f - valueV2)) - R0) / (R0 * 0.00385));

                                                    // Resistance is formed as in the other paths but
                                                    // without the division by 1000, then turned into
                                                    // temperature as (R - R0) / (R0 * 0.00385); R0 100
                                                    // and R 138.5 give 38.5 / 0.385 = 100.0.
                                                    ret.mValues.Add(new SensorValue(
                                                        SensorPhysicalSizes.Temperature,
                                                        Math.Round(valueV2, 1),
                                                        UnitStrings.GetUnitString(Units.Temp_GradCelsius),
                                                        null));
                                                    _l.RemoveRange(0, 4);
                                                }

                                                // After the readings their mean is appended as a
                                                // further Temperature value, built from the
                                                // Magnitude of the values already in ret; the fixed
                                                // length makes the divisor 4.
                                                valueV2 = 0;
                                                foreach (SensorValue v in ret.Values)
                                                {
                                                    valueV2 += v.Magnitude;
                                                }
                                                valueV2 /= ret.Values.Length;

                                                // Because the mean is appended last, callers find
                                                // the individual readings first and the average at
                                                // the end of Values.
                                                ret.mValues.Add(new SensorValue(
                                                    SensorPhysicalSizes.Temperature,
                                                    Math.Round(valueV2, 1),
                                                    UnitStrings.GetUnitString(Units.Temp_GradCelsius),
                                                    null));

                                                return ret;
                                        }
                                        // _vCode values other than 0x13 and 0x23 for these
                                        // _subvCode values are rejected.
                                        throw new NotImplementedException("Version not supported");
                                }
                                // _subvCode values outside 0x01 to 0x05 are rejected.
                                throw new NotImplementedException("VC not implemented!");
                            //ffAnswerData.Length == 18, ST102
                            default:
                                {
                                    #region Strain ST102
                                    // Every _appCode other than 0x00 takes this path, which needs
                                    // exactly eighteen bytes: header, three floats and one
                                    // reading.
                                    if (_ffAnswerData.Length != 18)
                                        throw new Exception("Wrong length! Should be 18.");
                                    // bytes:
                                    // 0x81 0x00 0x05 sensortype length rtref rref r0 r1 r2 rstrain
                                    // rtref_byte = 0;1;2;3[32bit]
                                    // rref = 4;5;6;7[32bit]
                                    // r0byte = 8;9;10;11[32bit]
                                    // r1 ignored = 12;13[bit32]
                                    // r2 ignored = 14;15[bit32]
                                    // rstrain = 16;17;18;19[bit32]

                                    float RTREF = BitConverter.ToSingle((_l.GetRange(0, 4)).ToArray(), 0);
                                    float RREF = BitConverter.ToSingle((_l.GetRange(4, 4)).ToArray(), 0);
                                    // The floats come from _l, while the reading below is taken
                                    // straight from _ffAnswerData[14..17], which is _l[12..15].
                                    float R0 = BitConverter.ToSingle((_l.GetRange(8, 4)).ToArray(), 0);

                                    double RSTRAIN = 0.0;
                                    {
                                        // Same 31-bit mask and sign offset as the other readings,
                                        // applied to the last four answer bytes.
                                        Int64 signed;
                                        // Check sign
                                        if ((_ffAnswerData[14] & 0x80) == 0)
                                            signed = 0x00000000L; // Pos
                                        else
                                            signed = -0x80000000L; // Neg

                                        // Convert value to uint
                                        RSTRAIN = _ffAnswerData[14] * 0x1000000 + _ffAnswerData[15] * 0x10000 + _ffAnswerData[16] * 0x100 + _ffAnswerData[17] & 0x7fffffff;

                                        // Add signed 
                                        RSTRAIN += signed;

                                        // Calculate R_Strain
                                        RSTRAIN = ((RSTRAIN * RREF) / (RTREF * 1e3f - RSTRAIN)) - R0;

                                        // The resistance minus R0, divided by R0 * 0.00385, gives
                                        // the temperature as in the _vCode 0x23 branch, returned
                                        // as a single value rounded to one decimal.
                                        RSTRAIN /= (R0 * 0.00385);
                                        return new SensorMeasurement(new SensorValue(SensorPhysicalSizes.Temperature, Math.Round(RSTRAIN, 1), UnitStrings.GetUnitString(Units.Temp_GradCelsius), null));
                                    }
                                    #endregion
                                }
                        }
                        
                    }
                // Acceleration answers hold three axes after the two header bytes, so at least
                // eight bytes are needed; only variant 0 is accepted.
                case 0x08://DMS acceleration
                    #region 0x08  DMS-Acceleration

                    {
                        if (_ffAnswerData[1] != 0)
                            throw new NotImplementedException("Wrong Sensor. Sensor bigger than 0 not implemented");

                        // Declared outside the loop and assigned on every iteration before it is
                        // used.
                        int signBits;

                        string sensorDescriptor = null;
                        SensorMeasurement ret = new SensorMeasurement();
                        for (int i = 0; i < 3; i++)
                        {
                            // Each axis is two bytes with the low byte first: x from bytes 2-3, y
                            // from 4-5, z from 6-7.
                            int msb = _ffAnswerData[2 + 2 * i + 1];
                            int lsb = _ffAnswerData[2 + 2 * i];

                            int raw = msb * 256 + lsb;

                            // Any set bit in 0x3000 marks a negative value; adding 0xFFFFF800
                            // (-2048) to the low 11 bits then gives two's complement. Example raw
                            // 0x3FFF: 2047 - 2048 = -1, giving -0.001; raw 0x03E8 gives 1000,
                            // which is 1.000.
                            if ((raw & 0x3000) == 0)
                                signBits = 0x0000; // Pos
                            else
                                signBits = unchecked((int)0xFFFFF800);

                            var valueV2 = Math.Round(((raw & 0x7FF) + signBits) * 0.001, 3);
                            // The loop index maps to an axis symbol, stored as the value's
                            // descriptor so the three Acceleration values can be told apart.
                            switch (i)
                            {
                                case 0:
                                    sensorDescriptor = SymbolStrings.xAxis;
                                    break;
                                case 1:
                                    sensorDescriptor = SymbolStrings.yAxis;
                                    break;
                                case 2:
                                    sensorDescriptor = SymbolStrings.zAxis;
                                    break;
                            }
                            ret.mValues.Add(new SensorValue(SensorPhysicalSizes.Acceleration, valueV2, UnitStrings.GetUnitString(Units.Acc_g), sensorDescriptor));
                        }
                        return ret;
                    }
                    #endregion
                // Sensor types other than 0x00 to 0x05 and 0x08 are rejected.
                default:
                    throw new NotImplementedException("Wrong Phy. Größe. Not supported");
            }
        }
        #endregion

        #region T200 Raw

        /// <summary>
        /// Decodes a framed block: four header bytes ('Q', a word count, 'Y' or 'y', a row count)
        /// followed by 8-byte chunks, each decoded by SensorValue.ParseFromT200Raw. Each
        /// measurement gets rowCount values, and measurements are produced until the bytes run out.
        /// </summary>
        internal static SensorMeasurement[] ParseFrom_Telid200Raw(byte[] _t200rawBytes)
        {
            // The header must be complete before any of its fields is read.
            if (_t200rawBytes.Length < 4)
                throw new ArgumentOutOfRangeException("Not enough bytes!");

            if (_t200rawBytes[0] != 0x51) //Q
                throw new ArgumentException("Q not found");

            // Set only by 'y'; it decides whether the timestamps are spaced out after parsing.
            bool safeMode = false;

            //The second byte shows the amount of words per sets of words.
            int wordCount = _t200rawBytes[1];

            //The third byte shows if the timestamp is correct. If the value can't be calibrated,
            //we still return the value, but with the letter y as highest byte.
            switch ((char)_t200rawBytes[2])
            {
                case 'Y':
                    break;
                case 'y':
                    safeMode = true;
                    break;
                default:
                    // Any third byte other than 'Y' or 'y' is rejected.
                    throw new ArgumentException("Y/y not found");
            }

            //Count of sensors on port 3
            int rowCount = _t200rawBytes[3];

            List<byte> l = new List<byte>();
            // Works on a copy, so removing bytes does not change the caller's array.
            l.AddRange(_t200rawBytes);

            //Remove first four bytes
            l.RemoveRange(0, 4);

            // A lower bound only: with wordCount 2 and rowCount 3 at least 24 bytes must follow
            // the header, and any bytes beyond that are consumed by the loop as well.
            if (l.Count < wordCount * rowCount * 4)
                throw new ArgumentOutOfRangeException("Not enough bytes!");

            List<SensorMeasurement> ret = new List<SensorMeasurement>();
            // Consumes rowCount * 8 bytes per measurement until the list is empty; a remainder
            // shorter than 8 bytes makes GetRange throw ArgumentException.
            while (l.Count > 0)
            {
                // Each new measurement takes the current time, so all timestamps of one block are
                // nearly equal before the adjustment below.
                SensorMeasurement s = new SensorMeasurement();
                for (int i = 0; i < rowCount; i++)
                {
                    s.mValues.Add(SensorValue.ParseFromT200Raw(l.GetRange(0, 8)));
                    l.RemoveRange(0, 8);
                }
                ret.Add(s);
            }

            // With 'Y', measurements are spaced 10 ms apart, ending at the last one: it keeps its
            // time, the one before moves back 10 ms, the next 20 ms, and so on. Example with three
            // measurements: ret[1] -10 ms, ret[0] -20 ms, ret[2] unchanged. With 'y' the times
            // stay as created.
            if (!safeMode)
            {
                if (ret.Count > 1)
                {
                    int subtractMillis = 10;
                    for (int i = ret.Count - 2; i >= 0; i--)
                    {
                        ret[i].Timestamp = ret[i].Timestamp.AddMilliseconds(-subtractMillis);
                        subtractMillis += 10;
                    }
                }
            }

            return ret.ToArray();
        }
        #endregion

        #region UHF ReadTemperature
        /// <summary>
        /// Decodes a big-endian 16-bit word from the first two data bytes; _sensorType selects one
        /// of four bit layouts, and each supported type yields one Celsius value.
        /// </summary>
        internal static SensorMeasurement ParseFrom_UhfReadTemperature(byte _sensorType, byte[] _dataBytes)
        {
            // The & 0xFF masks do not change a byte; the shift places the high byte. At least two
            // data bytes are required.
            long val = (((_dataBytes[0] & 0xFF) << 8));
            val += (_dataBytes[1] & 0xFF);

            //Ignore Bit 0 (standard/extended temp mode)
            //Check for messure error
            switch (_sensorType)
            {
                // Type 0x01 treats exactly 0x0100, and any word with bit 15 set, as a measurement
                // error.
                case 0x01:
                    if (val == 256)
                        throw new ArgumentException("Measurement error from sensor");

                    //Check if negativ
                    if ((val & 0x8000) > 0)
                        throw new ArgumentException("Measurement error from sensor");

                    //Is Negative?
                    int signed = 1;
                    // Bit 8 is the sign of a 9-bit two's complement value in quarter degrees. For
                    // negatives the bits above are filled, then the value is inverted and
                    // incremented to get its magnitude; 0x01FC becomes 4 after masking, which is 1
                    // whole degree and no fraction, giving -1.0.
                    if ((val & 0x0100) > 0)
                    {
                        signed = -1;

                        //Fill Bits with 1
                        val = val | 0xFFFFFE00;

                        //Invert
                        val = ~val;

                        //+1
                        val = val + 1;
                    }

                    //Remove signed bits
                    val &= 0x1FF;
                    //0>11
                    var fraction = (val & 0x3) * 0.25;
                    // The two low bits are the fraction in 0.25 steps and the rest are whole
                    // degrees; 0x0065 (101) gives 25 + 0.25 = 25.25.
                    val >>= 2;
                    return new SensorMeasurement(new SensorValue(SensorPhysicalSizes.Temperature, (signed * (val + fraction)), UnitStrings.GetUnitString(Units.Temp_GradCelsius), null));
                // Type 0x02 uses the low 10 bits linearly as raw * 0.18 - 89.3, so 500 gives 0.7;
                // the result is not rounded.
                case 0x02:
                    //Use lower 10bit first
                    val &= 0x3FF;

                    //Calc
                    double multiplicator = 0.18;
                    double offset = -89.3;
                    double temp = val * multiplicator;
                    temp += offset;

                    return new SensorMeasurement(new SensorValue(SensorPhysicalSizes.Temperature, temp, UnitStrings.GetUnitString(Units.Temp_GradCelsius), null));
                // Type 0x03 requires bit 0 clear; the upper 12 bits form a signed value in 0.0625
                // steps.
                case 0x03:
                    //Check if extended mode returns are required
                    if ((val & 0x0001) != 0x0000)
                        throw new ArgumentException("Requested STANDARD. Received EXTENDED");

                    //Check if negativ
                    if ((val & 0x8000) > 0)
                    {
                        //Remove first 4 (not supported) bits
                        val >>= 4;
                        //Cut stuff, which is too much >>(6+4) +1(Sign)
                        val &= 0x7FF;
                        //11Bit signed
                        val -= 0x800;
                    }
                    else
                    {
                        //Remove first 4 (not supported) bits
                        //Nothing else todo
                        val >>= 4;
                    }

                    // Example 0x1900 gives 400, which is 25.0; 0xFFF0 gives 0xFFF, masked to 2047,
                    // minus 2048 = -1, which is -0.0625.
                    return new SensorMeasurement(new SensorValue(SensorPhysicalSizes.Temperature, val * 0.0625, UnitStrings.GetUnitString(Units.Temp_GradCelsius), null));
                // Type 0x04 requires bit 0 set and keeps one more bit than 0x03: the upper 13 bits
                // form a signed value in 0.0625 steps.
                case 0x04:
                    //Check if extended mode returns are required
                    if ((val & 0x0001) != 0x0001)
                        throw new ArgumentException("Requested EXTENDED. Received STANDARD");

                    //Check if negativ
                    if ((val & 0x8000) > 0)
                    {
                        //Remove first 3 (not supported) bits
                        val >>= 3;
                        //Cut stuff, which is too much >>(7+3) +1(Sign)
                        val &= 0xFFF;
                        //12Bit signed
                        val -= 4096;
                    }
                    else
                    {
                        //Remove first 3 (not supported) bits
                        //Nothing else todo
                        val >>= 3;
                    }

                    // Example 0x0C81 gives 3201 >> 3 = 400, which is 25.0; 0xFFF9 gives 0x1FFF,
                    // masked to 4095, minus 4096 = -1, which is -0.0625.
                    return new SensorMeasurement(new SensorValue(SensorPhysicalSizes.Temperature, val * 0.0625, UnitStrings.GetUnitString(Units.Temp_GradCelsius), null));
            }
            // Reached for any _sensorType other than 0x01 to 0x04, since each handled case returns
            // or throws.
            throw new ArgumentException("Sensor not supported");
        }
        #endregion
    }
}
