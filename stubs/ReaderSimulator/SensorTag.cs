// Stand-in for the reader hardware: the TELID temperature sensor tag in the simulated reader's field.
using System;

namespace ReaderSimulator
{
    /// <summary>
    /// TELID temperature sensor tag measuring a fixed temperature. It gives the raw bytes the readers hand over,
    /// encoded the way the library decodes them (TELIDSensorResultInfo, SensorMeasurement):
    /// HF (3000 reader, command 0xBD) a simple temperature sensor without calibration,
    /// UHF (v4 reader) a tag whose UII is a DIN 15459 QC/MICS UID of product group 'M', code 'C', answering ReadTemperature.
    /// </summary>
    internal class TelidSensorTag
    {
        #region --- identification

        /// <summary>
        /// Serial number (HF info bytes 0..1, high first)
        /// </summary>
        private const int SERIAL_NUMBER = 4711;

        /// <summary>
        /// HF product group 0xFF, product code 0x20: simple temperature sensor, iIDL_3000.GetSensor reads no calibration for it
        /// </summary>
        private const byte HF_PRODUCT_GROUP = 0xFF, HF_PRODUCT_CODE = 0x20;

        /// <summary>
        /// HF version, sub-version and application code, ISO product code and version (ASCII characters)
        /// </summary>
        private const byte HF_VERSION = 0x10, HF_SUB_VERSION = 0x00, HF_APPLICATION = 0x00, HF_ISO_PRODUCT = (byte)'T', HF_ISO_VERSION = (byte)'1';

        /// <summary>
        /// Time the sensor needs for a measurement in ms; the library waits that long before it asks for the measurement
        /// </summary>
        private const byte HF_CALCULATION_TIME_MS = 20;

        /// <summary>
        /// HF measurement answer: sensor type 0x01 (analog port), sensor 0x00 (D0 temperature sensor, 0.0625 °C steps)
        /// </summary>
        private const byte HF_SENSOR_TYPE = 0x01, HF_SENSOR = 0x00;

        /// <summary>
        /// UHF UII: data identifier 25S, issuing agency QC, company TELN, product group M, product code C, version 1, serial number.
        /// 16 characters of 6 bits = 96 bit EPC.
        /// </summary>
        internal const string UHF_UII = "25SQCTELNMC14711";

        #endregion

        /// <summary>
        /// Temperature in °C the sensor measures
        /// </summary>
        internal double Temperature { get; private set; }

        /// <summary>
        /// The UHF tag carrying the sensor's UII (antenna 0, RSSI -50 dBm, no TID, 8 bytes user memory)
        /// </summary>
        internal EpcTag UhfTag { get; private set; }

        /// <summary>
        /// Creates the sensor tag
        /// </summary>
        /// <param name="_temperature">Temperature in °C it measures</param>
        internal TelidSensorTag(double _temperature)
        {
            Temperature = _temperature;
            UhfTag = new EpcTag(To6bitAscii(UHF_UII), new byte[0], 8, 0, -50);
        }

        /// <summary>
        /// HF info answer (0xBD with a sensor type): serial number (2, high first), product group, product code, version,
        /// sub-version, application code, ISO product code, ISO product version, calculation time in ms
        /// </summary>
        /// <returns>Info bytes</returns>
        internal byte[] GetHfInfo()
        {
            return new byte[] { (byte)(SERIAL_NUMBER >> 8), (byte)(SERIAL_NUMBER & 0xFF), HF_PRODUCT_GROUP, HF_PRODUCT_CODE, HF_VERSION,
                                HF_SUB_VERSION, HF_APPLICATION, HF_ISO_PRODUCT, HF_ISO_VERSION, HF_CALCULATION_TIME_MS };
        }

        /// <summary>
        /// HF measurement answer (0xBD with 0xFF 0x00): sensor type, sensor, raw value (2, high first) =
        /// 12 bit two's complement of the temperature in 0.0625 °C steps, shifted left by 4
        /// </summary>
        /// <returns>Measurement bytes</returns>
        internal byte[] GetHfMeasurement()
        {
            int raw = (Steps(0.0625) & 0xFFF) << 4;
            return new byte[] { HF_SENSOR_TYPE, HF_SENSOR, (byte)(raw >> 8), (byte)raw };
        }

        /// <summary>
        /// UHF ReadTemperature answer (2 bytes, high first) for the temperature sensor type asked for:
        /// 1 = 9 bit two's complement in 0.25 °C steps; 2 = (T + 89.3) / 0.18 in 10 bits;
        /// 3 = 12 bit two's complement in 0.0625 °C steps shifted left by 4 (bit 0 clear: standard mode);
        /// 4 = 13 bit two's complement in 0.0625 °C steps shifted left by 3, bit 0 set (extended mode)
        /// </summary>
        /// <param name="_type">Temperature sensor type 1..4</param>
        /// <returns>Raw bytes, null for another type</returns>
        internal byte[] GetUhfMeasurement(int _type)
        {
            int raw;
            switch (_type)
            {
                case 1:
                    raw = Steps(0.25) & 0x1FF;
                    break;
                case 2:
                    raw = (int)Math.Round((Temperature + 89.3) / 0.18) & 0x3FF;
                    break;
                case 3:
                    raw = (Steps(0.0625) & 0xFFF) << 4;
                    break;
                case 4:
                    raw = ((Steps(0.0625) & 0x1FFF) << 3) | 1;
                    break;
                default:
                    return null;
            }
            return new byte[] { (byte)(raw >> 8), (byte)raw };
        }

        /// <summary>
        /// Temperature as a whole number of steps
        /// </summary>
        /// <param name="_step">Step in °C</param>
        /// <returns>Number of steps, negative below 0 °C</returns>
        private int Steps(double _step)
        {
            return (int)Math.Round(Temperature / _step);
        }

        /// <summary>
        /// Packs characters ' '..'_' into 6-bit ASCII (ISO/IEC 15962: the lower 6 bits of each character), MSB first without gaps
        /// </summary>
        /// <param name="_text">Text whose length in bits (6 per character) is a multiple of 16</param>
        /// <returns>Packed bytes</returns>
        private static byte[] To6bitAscii(string _text)
        {
            byte[] bytes = new byte[_text.Length * 6 / 8];
            for (int i = 0; i < _text.Length; i++)
            {
                int code = _text[i] & 0x3F;
                for (int bit = 0; bit < 6; bit++)
                {
                    if ((code & (0x20 >> bit)) != 0)
                    {
                        int bitPos = i * 6 + bit;
                        bytes[bitPos / 8] |= (byte)(0x80 >> (bitPos % 8));
                    }
                }
            }
            return bytes;
        }
    }
}
