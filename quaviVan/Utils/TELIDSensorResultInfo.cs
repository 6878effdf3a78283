using quaviVan.Utils.TELID;
using System;

namespace quaviVan.Utils
{
    /// <summary>
    /// Result of a TELID sensor read: the identification of the sensor and its measurement.
    /// <para>
    /// HF (command 0xBD): the data bytes of the sensor's info answer are
    /// <code>
    /// byte 0..1  serial number (big endian; sent back to the reader to ask for the calibration)
    /// byte 2     product group (e.g. 0x4C, 0xFF)
    /// byte 3     product code (e.g. 0x24, 0x44, 0x50)
    /// byte 4     version code (e.g. 0x11, 0x21, 0x31)
    /// byte 5     sub-version code
    /// byte 6     application code
    /// byte 7     ISO product code (ASCII character)
    /// byte 8     ISO product version (ASCII character)
    /// byte 9     calculation time of the sensor in ms (0xFF: TELID not supported)
    /// </code>
    /// The measurement answer (0xBD with 0xFF) is passed as it is to SensorMeasurement.ParseFrom_Telid2xx.
    /// </para>
    /// <para>
    /// UHF: the identification comes from the tag's DIN 15459 QC/MICS UII
    /// (product group, product code, product version as characters, serial number as decimal number),
    /// the measurement from the data bytes of the ReadTemperature answer.
    /// </para>
    /// </summary>
    public class TELIDSensorResultInfo
    {
        #region --- Fields

        private readonly byte mSubVersionCode;
        private readonly byte mApplicationCode;
        private readonly char mIsoProductCode;
        private readonly char mIsoProductVersion;
        private readonly byte mCalculationTime_ms;
        private TELIDCalibration mCalibration;

        #endregion

        #region --- Properties

        /// <summary>
        /// Product group of the sensor.
        /// </summary>
        public byte ProductGroup { get; private set; }

        /// <summary>
        /// Product code of the sensor.
        /// </summary>
        public byte ProductCode { get; private set; }

        /// <summary>
        /// Version code of the sensor.
        /// </summary>
        public byte VersionCode { get; private set; }

        /// <summary>
        /// Serial number of the sensor.
        /// </summary>
        public int SerialNumber { get; private set; }

        /// <summary>
        /// Measurement of the sensor (values with physical size, magnitude and unit), null until set.
        /// </summary>
        public SensorMeasurement Measurement { get; private set; }

        #endregion

        #region --- Constructors

        /// <summary>
        /// Creates the result from the data bytes of the HF sensor info answer (layout see class description).
        /// </summary>
        /// <param name="_infoBytes">data bytes of the 0xBD info answer</param>
        internal TELIDSensorResultInfo(byte[] _infoBytes)
        {
            // Big endian: bytes 0x01, 0x2C give 300. The array needs at least 10 bytes, or an
            // IndexOutOfRangeException is thrown.
            SerialNumber = (_infoBytes[0] << 8) + _infoBytes[1];
            ProductGroup = _infoBytes[2];
            ProductCode = _infoBytes[3];
            VersionCode = _infoBytes[4];
            mSubVersionCode = _infoBytes[5];
            mApplicationCode = _infoBytes[6];
            // Each byte becomes the char with the same code (0..255).
            mIsoProductCode = (char)_infoBytes[7];
            mIsoProductVersion = (char)_infoBytes[8];
            mCalculationTime_ms = _infoBytes[9];
        }

        /// <summary>
        /// Creates the result from the UII of a UHF sensor tag (DIN 15459 QC/MICS).
        /// </summary>
        /// <param name="_uii">the UII as ASCII string</param>
        internal TELIDSensorResultInfo(string _uii)
        {
            // The fields mSubVersionCode, mApplicationCode, mIsoProductCode, mIsoProductVersion
            // and mCalculationTime_ms stay 0 or '\0' here. So for a UHF result,
            // GetCalculationTime_ms gives 0.
            DIN15459_UID_QCMICS uid = new DIN15459_UID_QCMICS(_uii);
            // These casts keep only the lowest byte of each value.
            ProductGroup = (byte)uid.ProductGroup;
            ProductCode = (byte)uid.ProductCode;
            VersionCode = (byte)uid.ProductVersion;
            // A serial number that does not parse as a decimal int gives 0.
            Int32.TryParse(uid.SerNum, out int serNum);
            SerialNumber = serNum;
        }

        #endregion

        #region --- Methods

        /// <summary>
        /// Time the sensor needs for a measurement, in ms (0xFF: TELID not supported).
        /// </summary>
        /// <returns></returns>
        internal uint GetCalculationTime_ms()
        {
            // The value is always 0..255, with 255 meaning TELID not supported.
            return mCalculationTime_ms;
        }

        /// <summary>
        /// Sets the calibration used to compute the measurement.
        /// </summary>
        /// <param name="_calibration">calibration of the sensor</param>
        internal void SetCalibration(TELIDCalibration _calibration)
        {
            mCalibration = _calibration;
        }

        /// <summary>
        /// Computes the measurement from the data bytes of the HF measurement answer.
        /// </summary>
        /// <param name="_measurementBytes">data bytes of the 0xBD measurement answer</param>
        internal void SetMeasurementBytes(byte[] _measurementBytes)
        {
            // mCalibration is passed as it is, so it is null unless SetCalibration ran first. Each
            // call replaces Measurement.
            Measurement = SensorMeasurement.ParseFrom_Telid2xx(ProductCode, VersionCode, mSubVersionCode, mApplicationCode, mIsoProductCode, mIsoProductVersion, _measurementBytes, mCalibration);
        }

        /// <summary>
        /// Computes the measurement from the data bytes of the UHF ReadTemperature answer.
        /// </summary>
        /// <param name="_sensorType">temperature sensor type in the lowest byte (1..4)</param>
        /// <param name="_dataBytes">data bytes of the ReadTemperature answer</param>
        internal void SetMeasurementBytes_UHF(int _sensorType, byte[] _dataBytes)
        {
            // Only the lowest byte of _sensorType is passed; 0x0102 gives 0x02.
            Measurement = SensorMeasurement.ParseFrom_UhfReadTemperature((byte)_sensorType, _dataBytes);
        }

        #endregion
    }
}
