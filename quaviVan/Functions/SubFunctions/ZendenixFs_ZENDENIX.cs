using System;
using System.Collections.Generic;
using quaviVan.Exceptions;
using quaviVan.Interfaces;
using quaviVan.Protocols;
using quaviVan.Utils;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Functions.SubFunctions
{
    /// <summary>Helper class for sydaRel from Selretec, used to read ID from ZENDENIX tags</summary>
    public class ZendenixFs_ZENDENIX
    {
        /// <summary>The result of the search of tag type + index.</summary>
        private class SearchResult
        {
            /// <summary>Gets the UID.</summary>
            internal byte[] Uid { get; private set; }

            /// <summary>Type of ZENDENIX RF (tag type)<br />
            /// 0 - ZENDENIX Advant (ZENDENIX Prime) <br />
            /// 1 - ISO15693<br />
            /// 2 - ISO14443-A <br />
            /// 3 - ISO14443-B
            /// </summary>
            internal byte RfType { get; private set; }

            /// <summary>Index [Must be adjusted before sending commands to the tag]</summary>
            internal int Index { get; private set; }

            /// <summary>Initializes a new instance of the <see cref="SearchResult"/> class.</summary>
            /// <param name="_uid">The UID.</param>
            /// <param name="_rfType">Type of the rf.</param>
            /// <param name="_index">The index.</param>
            internal SearchResult(byte[] _uid, byte _rfType, int _index)
            {
                Uid = _uid;
                RfType = _rfType;
                Index = _index;
            }
        }

        /// <summary>Finds/searches tag with ID and returns tagType and index of found tag
        /// <br />
        /// tagType is ZENDENIX Advant (0), ISO15693 (1), ISO14443-A (2) or ISO14443-B (3)
        /// </summary>
        /// <param name="_commHandler">The communication handler.</param>
        /// <param name="_uidToFind">The UID to find.</param>
        /// <param name="_systemMask">The system mask.</param>
        /// <returns></returns>
        private static SearchResult GetUid_IndexTagType(ICommunicationHandler _commHandler, byte[] _uidToFind, uint _systemMask)
        {
            bool _wasUidProtocol = false;
            bool _wasFindAnything = false;
            List<byte[]> _uids;

            // The ISO14443 flag also starts an ISO15693 UID read, and a match there is reported as
            // RfType 1. The protocols are tried in a fixed order, and the first match returns at
            // once, so the order decides which RfType wins if a UID shows up under more than one
            // protocol.
            if ((_systemMask & (uint)SystemMask.ISO15693) != 0 || (_systemMask & (uint)SystemMask.ISO14443) != 0)
            {
                _wasUidProtocol = true;
                _uids = ISO15693_ZENDENIX.ReadUIDs(_commHandler, out _);
                if (_uids != null && _uids.Count > 0)
                {
                    _wasFindAnything = true;
                    for (byte _i = 0; _i < _uids.Count; _i++)
                    {
                        // Index is the tag's position in this protocol's UID list. Callers pass it
                        // as the selector byte to SelectTxp, so it is only meaningful together
                        // with RfType.
                        if (Compare.CompareByteArrays(_uidToFind, _uids[_i])) { return new SearchResult(_uidToFind, 1, _i); }
                    }
                }
            }
            if ((_systemMask & (uint)SystemMask.ISO14443A) != 0)
            {
                _wasUidProtocol = true;
                _uids = ISO14443A_ZENDENIX.ReadUIDs(_commHandler, out _);
                if (_uids != null && _uids.Count > 0)
                {
                    _wasFindAnything = true;
                    for (byte _i = 0; _i < _uids.Count; _i++)
                    {
                        if (Compare.CompareByteArrays(_uidToFind, _uids[_i])) { return new SearchResult(_uidToFind, 2, _i); }
                    }
                }
            }
            if ((_systemMask & (uint)SystemMask.ISO14443B) != 0)
            {
                _wasUidProtocol = true;
                _uids = ISO14443B_ZENDENIX.ReadUIDs(_commHandler, out _);
                if (_uids != null && _uids.Count > 0)
                {
                    _wasFindAnything = true;
                    for (byte _i = 0; _i < _uids.Count; _i++)
                    {
                        if (Compare.CompareByteArrays(_uidToFind, _uids[_i])) { return new SearchResult(_uidToFind, 3, _i); }
                    }
                }
            }
            if ((_systemMask & (uint)SystemMask.LEGICLTM) != 0)
            {
                // Once a UID protocol has run, the reader is put back to idle before the Zendenix
                // search.
                if (_wasUidProtocol) { Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS); }
                _uids = ZendenixRf_ZENDENIX.ReadUIDs(_commHandler, out _);  // WithCheckBytes
                if (_uids != null && _uids.Count > 0)
                {
                    _wasFindAnything = true;
                    for (byte _i = 0; _i < _uids.Count; _i++)
                    {
                        if (Compare.CompareByteArrays(_uidToFind, _uids[_i])) { return new SearchResult(_uidToFind, 0, _i); }
                    }
                }
            }
            // RfType 255 with Index -1 means tags were seen but none had the wanted UID. A null
            // return means no enabled protocol reported any tag.
            if (_wasFindAnything) { return new SearchResult(_uidToFind, 255, -1); }
            return null;
        }


        /// <summary>Reads the bytes.</summary>
        /// <param name="_commHandler">The communication handler.</param>
        /// <param name="_UID">The UID.</param>
        /// <param name="_page">The page.</param>
        /// <param name="_from">From.</param>
        /// <param name="_length">The length.</param>
        /// <param name="_systemMask">The system mask.</param>
        /// <returns></returns>
        public static byte[] ReadBytes(ICommunicationHandler _commHandler, byte[] _UID, byte _page, int _from, int _length, uint _systemMask = 0x000009A1 /*TagTypeStateMask.BasicSystems*/)
        {
            // Length is cast to byte for Read, so it must be between 0 and 255.
            if (_from < 0 || _length < 0) { throw new ArgumentOutOfRangeException("From/Length out of range"); }
            if (_length > byte.MaxValue) { throw new ArgumentException("Length is too big"); }

            // 1. Receive TagType & Index
            SearchResult _foundTag = GetUid_IndexTagType(_commHandler, _UID, _systemMask);
            if (_foundTag == null) { return null; }  // Error 

            // A UID was given but no tag matched it. The reader is returned to idle before
            // throwing, as on every other exit after the search.
            if (_UID != null && _foundTag.Index == -1)
            {
                Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
                throw new ArgumentException("Wrong UID");
            }

            // 2. SelectTxp with ReceivedIndex
            byte[] _resultPart = ZENDENIX_DIRECT.SelectTxp(_commHandler, _foundTag.RfType, (byte)_foundTag.Index, 0, 0);
            // Each failed step resets the application state before returning null, so no exit
            // leaves a tag selected.
            if (_resultPart == null || Protocol_ZENDENIX.GetResultByte(_resultPart) != 0) { Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS); return null; }

            // 3. SearchSegment Command -> Needs password for locks
            _resultPart = ZENDENIX_DIRECT.SearchSegment(_commHandler, _page, 0, null); // No Password Needed, Get Read Access if free/none/public
            if (_resultPart == null || Protocol_ZENDENIX.GetResultByte(_resultPart) != 0) { Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS); return null; }

            // 4. Read bytes
            _resultPart = ZENDENIX_DIRECT.Read(_commHandler, _from, (byte)_length);
            // The reset happens before the result check, so the reader leaves the selected state
            // whether or not the read succeeded.
            Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
            if (_resultPart != null && Protocol_ZENDENIX.GetResultByte(_resultPart) == 0)
            {
                // The response data starts with a result byte. For example, a data length of 9
                // gives 8 bytes copied from offset 1.
                byte[] _readBytes = new byte[Protocol_ZENDENIX.GetDataLength(_resultPart) - 1];  // Without first result byte                    
                Array.Copy(Protocol_ZENDENIX.GetDataBytes(_resultPart), 1, _readBytes, 0, _readBytes.Length);

                return _readBytes;
            }
            Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
            return null;
        }

        /// <summary>Writes the bytes.
        /// </summary>
        /// <param name="_commHandler">The communication handler.</param>
        /// <param name="_UID">The UID.</param>
        /// <param name="_page">The page.</param>
        /// <param name="_from">From.</param>
        /// <param name="_data">The data to write. (length is also important).</param>
        /// <param name="_systemMask">The system mask.</param>
        /// <returns></returns>
        public static bool WriteBytes(ICommunicationHandler _commHandler, byte[] _UID, byte _page, int _from, byte[] _data, uint _systemMask = 0x000009A1 /*TagTypeStateMask.BasicSystems*/)
        {
            if (_from < 0) { throw new ArgumentOutOfRangeException("From out of range"); }
            if (_data == null) { throw new ArgumentNullException("_data"); }
            // The data length is limited to what fits in one byte, matching the 255 limit on
            // reads.
            if (_data.Length > byte.MaxValue) { throw new ArgumentException("Too many bytes"); }

            // 1. Receive TagType                       & Index
            SearchResult _foundTag = GetUid_IndexTagType(_commHandler, _UID, _systemMask);
            if (_foundTag == null) { return false; }  // Error 

            if (_UID != null && _foundTag.Index == -1)
            {
                Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
                throw new ArgumentException("Wrong UID");
            }

            // 2. SelectTxp with ReceivedIndex
            byte[] _resultPart = ZENDENIX_DIRECT.SelectTxp(_commHandler, _foundTag.RfType, (byte)_foundTag.Index, 0, 0);
            // This uses the same failure handling as ReadBytes: reset, then return false.
            if (_resultPart == null || Protocol_ZENDENIX.GetResultByte(_resultPart) != 0) { Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS); return false; }

            // 3. SearchSegment Command -> Needs password for locked pages
            _resultPart = ZENDENIX_DIRECT.SearchSegment(_commHandler, _page, 0, null); // No Password Needed, Get Read Access if free/none/public
            if (_resultPart == null || Protocol_ZENDENIX.GetResultByte(_resultPart) != 0) { Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS); return false; }

            // 4. Write bytes
            _resultPart = ZENDENIX_DIRECT.Write(_commHandler, _from, _data);
            // The reset happens before the result check, so the reader leaves the selected state
            // on success and on failure.
            Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
            if (_resultPart != null && Protocol_ZENDENIX.GetResultByte(_resultPart) == 0)
            {
                return true;
            }
            
            Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
            return false;
        }


        /// <summary>[For Factory Testing Only] Undocumented READ of Segment-Header, and 7 Slim Bytes.
        /// With UID given and selected: SelectTxp Res &lt;0-2,3E&gt; SelectSegment Res &lt;0-2,0&gt; Read 7(+2 on sl400, don't request) bytes, (Res &lt;0-2,40&gt;)
        /// </summary>
        /// <param name="_commHandler">The communication handler.</param>
        /// <param name="_systemMask">The system mask.
        /// <pre>PcdCoding Systems (i.a. Rf68(Hitag1), Hitag S, ...) 0x00_00_01_FF
        /// PcdProtocollData Systems (i.a. RfZendenix(Advant), i-Code) 0x00_04_08_E0
        /// Special Options (0 only) at 0x10_00_00_00
        /// [others look documentation, or thescreenshot in project folder]</pre>
        /// </param>
        /// <returns>Intern TAGID &lt;b0,..b3&gt;; Whole SYDAREL &lt;b0,..b3, b4,..b6&gt;; all other 8 Bytes</returns>
        public static PersonalBadgeResultInfo ReadPersonalBadgeID(ICommunicationHandler _commHandler, uint _systemMask)
        {
            // With no UID, the first tag found under the mask is used. Segment 0 and no stamp
            // bytes are used.
            return ReadPersonalBadgeID(_commHandler, _systemMask, null, 0, null);
        }

        /// <summary>[For Factory Testing Only] Undocumented READ of Segment-Header, and 7 Slim Bytes.
        /// With UID given and selected: SelectTxp Res &lt;0-2,3E&gt; SelectSegment Res &lt;0-2,0&gt; Read 7(+2 on sl400, don't request) bytes, (Res &lt;0-2,40&gt;)
        /// </summary>
        /// <param name="_commHandler">The communication handler.</param>
        /// <param name="_UID">The uid, if NULL, it will search for first TAG found (any type).</param>
        /// <param name="_systemMask">The system mask.
        /// <pre>PcdCoding Systems (i.a. Rf68(Hitag1), Hitag S, ...) 0x00_00_01_FF
        /// PcdProtocollData Systems (i.a. RfZendenix(Advant), i-Code) 0x00_04_08_E0
        /// Special Options (0 only) at 0x10_00_00_00
        /// [others look documentation, or thescreenshot in project folder]</pre>
        /// </param>
        /// <returns>Intern TAGID &lt;b0,..b3&gt;; Whole SYDAREL &lt;b0,..b3, b4,..b6&gt;; all other 8 Bytes</returns>
        public static PersonalBadgeResultInfo ReadPersonalBadgeID(ICommunicationHandler _commHandler, uint _systemMask, byte[] _UID)
        {
            return ReadPersonalBadgeID(_commHandler, _systemMask, _UID, 0, null);
        }

        /// <summary>[For Factory Testing Only] Undocumented READ of Segment-Header, and 7 Slim Bytes.
        /// With UID given and selected: SelectTxp Res &lt;0-2,3E&gt; SelectSegment Res &lt;0-2,0&gt; Read 7(+2 on sl400, don't request) bytes, (Res &lt;0-2,40&gt;)
        /// </summary>
        /// <param name="_commHandler">The communication handler.</param>
        /// <param name="_UID">The uid, if NULL, it will search for first TAG found (any type).</param>
        /// <param name="_systemMask">The system mask.
        /// <pre>PcdCoding Systems (i.a. Rf68(Hitag1), Hitag S, ...) 0x00_00_01_FF
        /// PcdProtocollData Systems (i.a. RfZendenix(Advant), i-Code) 0x00_04_08_E0
        /// Special Options (0 only) at 0x10_00_00_00
        /// [others look documentation, or thescreenshot in project folder]</pre>
        /// </param>
        /// <param name="_firstSegmentSearch">The first segment to look for (search segment).</param>
        /// <returns>Intern TAGID &lt;b0,..b3&gt;; Whole SYDAREL &lt;b0,..b3, b4,..b6&gt;; all other 8 Bytes</returns>
        public static PersonalBadgeResultInfo ReadPersonalBadgeID(ICommunicationHandler _commHandler, uint _systemMask, byte[] _UID, byte _firstSegmentSearch)
        {
            return ReadPersonalBadgeID(_commHandler, _systemMask, _UID, _firstSegmentSearch, null);
        }

        /// <summary>
        /// [For Factory Testing Only] Undocumented READ of Segment-Header, and 7 Slim Bytes.
        /// With UID given and selected: SelectTxp Res &lt;0-2,3E&gt;
        /// SelectSegment Res &lt;0-2,0&gt; Read 7(+2 on sl400, don't request) bytes, (Res &lt;0-2,40&gt;)
        /// </summary>
        /// <param name="_commHandler">The communication handler.</param>
        /// <param name="_UID">The uid, if NULL, it will search for first TAG found (any type).</param>
        /// <param name="_systemMask">The system mask.
        /// <pre>PcdCoding Systems (i.a. Rf68(Hitag1), Hitag S, ...) 0x00_00_01_FF
        /// PcdProtocollData Systems (i.a. RfZendenix(Advant), i-Code) 0x00_04_08_E0
        /// Special Options (0 only) at 0x10_00_00_00
        /// [others look documentation, or thescreenshot in project folder]</pre>
        /// </param>
        /// <param name="_firstSegmentSearch">The first segment to look for (search segment).</param>
        /// <param name="_segmentStampBytes">The bytes which are in the first segment, that must match to search.
        /// Counted from start of first segment.
        /// If Null, then you may use <paramref name="_firstSegmentSearch"/> to search, or read the info, or <paramref name="_firstSegmentSearch"/>=0 to use always the first segment.</param>
        /// <returns>Intern TAGID &lt;b0,..b3&gt;; Whole SYDAREL &lt;b0,..b3, b4,..b6&gt;; all other 8 Bytes</returns>
        public static PersonalBadgeResultInfo ReadPersonalBadgeID(ICommunicationHandler _commHandler, uint _systemMask, byte[] _UID, byte _firstSegmentSearch, byte[] _segmentStampBytes)
        {
            // 1. Receive TagType & Index
            int _foundIndex = -1;
            // RfType 0 is the Zendenix default. It is overwritten by whichever branch below runs.
            byte _rfType = 0;
            byte[] _uidToUse = null;

            if (_UID != null)
            {
                // A null result and a non-matching UID both leave _foundIndex at -1, because a
                // non-match returns Index -1.
                SearchResult _res = GetUid_IndexTagType(_commHandler, _UID, _systemMask);
                if (_res != null) 
                { 
                    _foundIndex = _res.Index;
                    _rfType = _res.RfType;
                }
                _uidToUse = _UID;
            }
            else
            {
                // With no UID, the first protocol in this order that reports any tag wins, and its
                // first UID (index 0) is used. Later branches are skipped once _foundIndex is set.
                bool _wasUidProtocol = false;
                if ((_systemMask & (uint)SystemMask.ISO15693) != 0 || (_systemMask & (uint)SystemMask.ISO14443) != 0)
                {
                    _wasUidProtocol = true;
                    // _rfType is set before the read. If nothing is found here, a later branch
                    // overwrites it, or the -1 check below ends the call.
                    _rfType = 1;
                    List<byte[]> _uids = ISO15693_ZENDENIX.ReadUIDs(_commHandler, out _);
                    if (_uids != null && _uids.Count > 0)
                    {
                        _foundIndex = 0;
                        _uidToUse = _uids[0];
                    }
                }
                if (_foundIndex == -1 && (_systemMask & (uint)SystemMask.ISO14443A) != 0)
                {
                    _wasUidProtocol = true;
                    _rfType = 2;
                    List<byte[]> _uids = ISO14443A_ZENDENIX.ReadUIDs(_commHandler, out _);
                    if (_uids != null && _uids.Count > 0)
                    {
                        _foundIndex = 0;
                        _uidToUse = _uids[0];
                    }
                }
                if (_foundIndex == -1 && (_systemMask & (uint)SystemMask.ISO14443B) != 0)
                {
                    _wasUidProtocol = true;
                    _rfType = 3;
                    List<byte[]> _uids = ISO14443B_ZENDENIX.ReadUIDs(_commHandler, out _);
                    if (_uids != null && _uids.Count > 0)
                    {
                        _foundIndex = 0;
                        _uidToUse = _uids[0];
                    }
                }
                if (_foundIndex == -1 && (_systemMask & (uint)SystemMask.LEGICLTM) != 0)
                {
                    if (_wasUidProtocol) { Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS); }  // Necessary before Zendenix -> back to idle
                    _rfType = 0;
                    List<byte[]> _uids = ZendenixRf_ZENDENIX.ReadUIDs(_commHandler, out _);  // WithCheckBytes
                    if (_uids != null && _uids.Count > 0)
                    {
                        _foundIndex = 0;
                        _uidToUse = _uids[0];
                    }
                }
            }

            // A given UID that matched nothing throws. With no UID given, the absence of any tag
            // returns null.
            if (_foundIndex == -1 || _uidToUse == null)
            { 
                Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
                if (_UID != null)
                {
                    throw new ArgumentException("Wrong UID");
                }
                return null;
            }

            // 2. SelectTxp
            byte[] _resultPart = ZENDENIX_DIRECT.SelectTxp(_commHandler, _rfType, (byte)_foundIndex, 0, 0);
            if (_resultPart == null || Protocol_ZENDENIX.GetResultByte(_resultPart) != 0) { Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS); return null; }

            // 3. SearchSegment(Header) Command
            _resultPart = ZENDENIX_DIRECT.SearchSegment(_commHandler, _firstSegmentSearch, 0, _segmentStampBytes);
            if (_resultPart == null || Protocol_ZENDENIX.GetResultByte(_resultPart) != 0) { Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS); return null; }

            // 4. Read Segment-Header
            _resultPart = ZENDENIX_DIRECT.Read(_commHandler, 0, 7);
            Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
            if (_resultPart != null && Protocol_ZENDENIX.GetResultByte(_resultPart) == 0)
            {
                // The result byte is dropped as in ReadBytes. At least 7 bytes must follow it, or
                // the copies below throw.
                byte[] _readBytes = new byte[Protocol_ZENDENIX.GetDataLength(_resultPart) - 1];  // Without first result byte                    
                Array.Copy(Protocol_ZENDENIX.GetDataBytes(_resultPart), 1, _readBytes, 0, _readBytes.Length);

                byte[] _chipIdBytes = new byte[4];  // <ID1 ID2 ID3 ID4>
                byte[] _dataAfterId = new byte[3];  // <3 bytes data following the ID>
                Array.Copy(_readBytes, _chipIdBytes, _chipIdBytes.Length);
                Array.Copy(_readBytes, 4, _dataAfterId, 0, _dataAfterId.Length);

                // 5. Return string - Some sort of "SYDAREL"
                uint _numIntFromChip = (uint)_chipIdBytes[0] * 16777216 + (uint)_chipIdBytes[1] * 65536 + (uint)_chipIdBytes[2] * 256 + (uint)_chipIdBytes[3];
                // The badge ID is the decimal ID, then " | ", then the hex of the three following
                // bytes.
                string _badgeID = _numIntFromChip + " | " + HexConverter.FromByteArray(_dataAfterId);

                // The UID actually used is returned, which is the found one when none was given.
                return new PersonalBadgeResultInfo(_uidToUse, _badgeID);
            }

            Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS); return null;
        }
    }
}
