/*
 * Further narrows a QC UII to data identifier 25S and company TELN, then splits the product info
 * into group, code, an optional version and a serial number. For code B outside the versioned
 * groups, the first four serial characters are checked against a CRC16 of the rest. String and
 * byte input both pass through DIN15459_UID and DIN15459_UID_QC, so their checks run first.
 */
using System;

namespace quaviVan.Utils
{
    public class DIN15459_UID_QCMICS
    {
        private readonly byte[] mUidBytes;
        public String DataIdentifier { get; private set; }
        public String IssuingAgencyCode { get; private set; }
        public String CompanyID { get; private set; }
        public Char ProductGroup { get; private set; }
        public Char ProductCode { get; private set; }
        public Char ProductVersion { get; private set; }
        public String SerNum { get; private set; }
        public DIN15459_UID_QCMICS(DIN15459_UID_QC _uidQC)
        {
            if (_uidQC.DataIdentifier != "25S")
            {
                throw new ArgumentException("DataIdentifier MUST be \"25S\"");
            }
            DataIdentifier = _uidQC.DataIdentifier;
            IssuingAgencyCode = _uidQC.IssuingAgencyCode;
            if (_uidQC.CompanyID != "TELN")
            {
                throw new ArgumentException("CompanyID MUST be \"TELN\". Use \"UHF_UID class instead\"");
            }
            CompanyID = _uidQC.CompanyID;
            ProductGroup = _uidQC.CompanyProductInfo[0];
            ProductCode = _uidQC.CompanyProductInfo[1];
            // A space marks a missing version; UIDString uses it to drop that field.
            ProductVersion = ' ';
            // These groups carry a version character before the serial number. Example: product
            // info HA1234 gives group H, code A, version 1 and serial 234. CA1234 falls to the
            // default branch instead and gives serial 1234 with no version.
            switch (ProductGroup)
            {
                case 'H':
                case 'K':
                case 'L':
                case 'M':
                case 'N':
                case 'O':
                case 'P':
                case 'U':
                    ProductVersion = _uidQC.CompanyProductInfo[2];
                    SerNum = _uidQC.CompanyProductInfo.Substring(3);
                    break;
                default:
                    SerNum = _uidQC.CompanyProductInfo.Substring(2);
                    // Only code B in the unversioned groups is checked. Its serial needs at least
                    // ten characters: four check characters plus six or more data characters.
                    if (ProductCode == 'B')
                    {
                        if (SerNum.Length < 10)
                        {
                            throw new ArgumentException("Not enough SerNum chars!");
                        }
                        // The CRC runs over the serial characters after the fourth, using the
                        // start value and parameters shown. Its HexConverter text must compare
                        // equal to the first four serial characters, so a mismatch in letter case
                        // also fails.
                        Byte[] _databytes = HelperFunctions.AsciiConverter.ToByteArray(SerNum.Substring(4));
                        Byte[] _crc = HelperFunctions.CRC16.GetCRC16(0xFFFF, 0xB0C1, _databytes, false);
                        if (HelperFunctions.HexConverter.FromByteArray(_crc).CompareTo(SerNum.Substring(0, 4)) != 0)
                        {
                            throw new ArgumentException("Something is wrong with the SerNum");
                        }
                    }
                    break;
            }
        }

        public DIN15459_UID_QCMICS(String _UID) : this (new DIN15459_UID_QC(_UID))
        {
        }
        /// <summary>
        /// Only the byte path keeps the input array for GetUIIBytes.
        /// </summary>
        public DIN15459_UID_QCMICS(Byte[] _uidBytes) : this (new DIN15459_UID_QC(_uidBytes))
        {
            mUidBytes = _uidBytes;
        }
        public String UIDString
        {
            get {
                // With a version: 25S-QC-TELN-H A 1 234; without one: 25S-QC-TELN-C A 1234.
                if (ProductVersion != ' ')
                {
                    return String.Format("{0}-{1}-{2}-{3} {4} {5} {6}", DataIdentifier, IssuingAgencyCode, CompanyID, ProductGroup, ProductCode, ProductVersion, SerNum);
                }
                else
                {
                    return String.Format("{0}-{1}-{2}-{3} {4} {5}", DataIdentifier, IssuingAgencyCode, CompanyID, ProductGroup, ProductCode, SerNum);
                }
            }
        }

        public Byte[] GetUIIBytes()
        {
            return mUidBytes;
        }

        public override String ToString()
        {
            String _retVal = "";
            _retVal = _retVal + String.Format("UII: {0}{1}", UIDString, Environment.NewLine);
            _retVal = _retVal + String.Format("DataIdentifier: {0}{1}", DataIdentifier, Environment.NewLine);
            _retVal = _retVal + String.Format("IssuingAgencyCode: {0}{1}", IssuingAgencyCode, Environment.NewLine);
            _retVal = _retVal + String.Format("Company: {0}{1}", CompanyID, Environment.NewLine);
            _retVal = _retVal + String.Format("ProductGroup: {0}{1}", ProductGroup, Environment.NewLine);
            _retVal = _retVal + String.Format("ProductCode: {0}{1}", ProductCode, Environment.NewLine);
            _retVal = _retVal + String.Format("ProductVersion: {0}{1}", ProductVersion, Environment.NewLine);
            _retVal = _retVal + String.Format("SerNum: {0}{1}", SerNum, Environment.NewLine);
            return _retVal;
        }
    }
}
