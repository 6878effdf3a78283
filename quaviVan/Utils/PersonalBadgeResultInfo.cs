using quaviVan.Utils.HelperFunctions;
using System;
using System.IO.Ports;
using System.Runtime.CompilerServices;

namespace quaviVan.Utils
{
    /// <summary>
    /// Holds info of a found personal security badge
    /// </summary>
    public class PersonalBadgeResultInfo
    {
        /// <summary>
        /// UID of the tag or <c>null</c> the read ID is not stored into the result class instance
        /// </summary>
        public byte[] TagID { get; private set; }

        /// <summary>
        /// Badge ID or <c>null</c> the read ID is not stored into the result class instance
        /// </summary>
        public string BadgeID { get; private set; }

        /// <summary>
        /// Either value may be null, and ToString leaves out the matching line.
        /// </summary>
        internal PersonalBadgeResultInfo(byte[] _uidBytes, string _badgeID)
        {
            TagID = _uidBytes;
            BadgeID = _badgeID;
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>Elements of the value of this instance in string representation</returns>
        public override string ToString()
        {
            // If both values are null the result is an empty string. Otherwise every line,
            // including the last, ends with a newline.
            string _s = "";
            if (TagID != null)
                _s += String.Format("TagID: {0}{1}", HexConverter.FromByteArray(TagID), Environment.NewLine);
            if (BadgeID != null)
                _s += String.Format("BadgeID: {0}{1}", BadgeID, Environment.NewLine); ;
            return _s;
        }
    }
}
