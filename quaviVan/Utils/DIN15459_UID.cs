/*
 * Splits a text UII into data identifier, issuing agency code and company data, taking either a
 * string or bytes decoded by Ascii6bitConverter, and joins the parts with hyphens for display.
 * DIN15459_UID_QC takes these parts as its input, so the split made here decides what that class
 * sees.
 */
using System;
using System.Text.RegularExpressions;

namespace quaviVan.Utils
{
    public class DIN15459_UID
    {
        /// <summary>
        /// Only the byte constructor sets this; it stays null for string input, and GetUIIBytes
        /// then returns null.
        /// </summary>
        private readonly byte[] mUidBytes;
        public String DataIdentifier { get; private set; }
        public String IssuingAgencyCode { get; private set; }
        public String CompanyData { get; private set; }
        public DIN15459_UID(String _UID)
        {
            // Up to three digits followed by one capital letter at a word boundary, for example
            // 25S.
            Regex _rgxDataIdentifier = new Regex(@"\b\d{0,3}[A-Z]");

            // If nothing matches, no exception is thrown and all three properties stay null.
            if (_rgxDataIdentifier.IsMatch(_UID))
            {
                DataIdentifier = _rgxDataIdentifier.Match(_UID).Value;
                String _companyInfo = _UID.Substring(DataIdentifier.Length, (_UID.Length - DataIdentifier.Length));
                // The first character after the identifier sets the agency code length: digits and
                // A to J take one character, K takes three, L to U take two, and anything above U
                // takes three. Characters below '0' throw. Example: 25SQCTELN123 gives identifier
                // 25S, agency QC (Q falls in L to U) and company data TELN123.
                if (_companyInfo[0] >= '0')
                {
                    if (_companyInfo[0] <= '9')
                    {
                        IssuingAgencyCode = _companyInfo.Substring(0, 1);
                        CompanyData = _companyInfo.Substring(1, _companyInfo.Length - 1);
                    }
                    else if (_companyInfo[0] <= 'J')
                    {
                        IssuingAgencyCode = _companyInfo.Substring(0, 1);
                        CompanyData = _companyInfo.Substring(1, _companyInfo.Length - 1);
                    }
                    else if (_companyInfo[0] <= 'K')
                    {
                        IssuingAgencyCode = _companyInfo.Substring(0, 3);
                        CompanyData = _companyInfo.Substring(3, _companyInfo.Length - 3);
                    }
                    else if (_companyInfo[0] <= 'U')
                    {
                        IssuingAgencyCode = _companyInfo.Substring(0, 2);
                        CompanyData = _companyInfo.Substring(2, _companyInfo.Length - 2);
                    }
                    else
                    {
                        IssuingAgencyCode = _companyInfo.Substring(0, 3);
                        CompanyData = _companyInfo.Substring(3, _companyInfo.Length - 3);
                    }
                }
                else
                {
                    throw new ArgumentException("IAC not supported");
                }
            }
        }
        /// <summary>
        /// Decodes from offset 0, runs the string constructor, then stores a reference to the same
        /// array.
        /// </summary>
        public DIN15459_UID(Byte[] _uidBytes) : this(HelperFunctions.Ascii6bitConverter.ToASCIIString(_uidBytes, 0))
        {
            mUidBytes = _uidBytes;
        }

        /// <summary>
        /// Parts 25S, QC and TELN123 give 25S-QC-TELN123.
        /// </summary>
        public String UIDString { get { return String.Format("{0}-{1}-{2}", DataIdentifier, IssuingAgencyCode, CompanyData); } }

        public Byte[] GetUIIBytes()
        {
            return mUidBytes;
        }

        public override String ToString() {
            String _retVal = "";
            _retVal = _retVal + String.Format("UII: {0}{1}", UIDString, Environment.NewLine);
            _retVal = _retVal + String.Format("DataIdentifier: {0}{1}", DataIdentifier, Environment.NewLine);
            _retVal = _retVal + String.Format("IssuingAgencyCode: {0}{1}", IssuingAgencyCode, Environment.NewLine);
            _retVal = _retVal + String.Format("CompanyData: {0}{1}", CompanyData, Environment.NewLine);
            return _retVal;
        }
    }
}
