/*
 * Narrows a parsed DIN15459_UID to agency code QC and splits its company data into a
 * four-character company ID and the remaining product info. Both the string and the byte
 * constructor parse through DIN15459_UID first, and DIN15459_UID_QCMICS builds on the result.
 */
using System;

namespace quaviVan.Utils
{
    public class DIN15459_UID_QC
    {
        private readonly byte[] mUidBytes;

        public String DataIdentifier { get; private set; }
        public String IssuingAgencyCode { get; private set; }
        public String CompanyID { get; private set; }
        public String CompanyProductInfo { get; private set; }
        public DIN15459_UID_QC(DIN15459_UID _uid)
        {
            DataIdentifier = _uid.DataIdentifier;
            // A UII whose identifier did not match leaves the agency code null, so it fails here
            // as well.
            if (_uid.IssuingAgencyCode != "QC")
            {
                throw new ArgumentException("Issuing Agency MUST be \"QC\"");
            }
            IssuingAgencyCode = _uid.IssuingAgencyCode;
            // Four or more characters are accepted, so the product info after the first four may
            // be empty.
            if (_uid.CompanyData.Length < 4)
            {
                throw new ArgumentException("CompanyID Length must be 4 for Euro Data Council CIDs");
            }
            CompanyID = _uid.CompanyData.Substring(0, 4);
            CompanyProductInfo = _uid.CompanyData.Substring(4, (_uid.CompanyData.Length - 4));
        }
        public DIN15459_UID_QC(String _uidStr) : this(new DIN15459_UID(_uidStr))
        {
        }
        /// <summary>
        /// Only this constructor fills mUidBytes; the string path leaves it null.
        /// </summary>
        public DIN15459_UID_QC(Byte[] _uidBytes) : this (new DIN15459_UID(_uidBytes))
        {
            mUidBytes = _uidBytes;
        }
        public String UIDString {
            get
            {
                // Example: 25S, QC, TELN and HA1234 format as 25S-QC-TELN-HA1234.
                return String.Format("{0}-{1}-{2}-{3}", DataIdentifier, IssuingAgencyCode, CompanyID, CompanyProductInfo);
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
            _retVal = _retVal + String.Format("CompanyID: {0}{1}", CompanyID, Environment.NewLine);
            _retVal = _retVal + String.Format("Company ProductInfo: {0}{1}", CompanyProductInfo, Environment.NewLine);
            return _retVal;
        }
    }
}
