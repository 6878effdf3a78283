using quaviVan.Functions.SubFunctions;
using quaviVan.Interfaces;
using System;
using System.IO.Ports;
using System.Runtime.CompilerServices;

namespace quaviVan.Utils
{
    /// <summary>
    /// Holds selection outputs in ISO14443A mode
    /// </summary>
    public class ISO14443A_UidSak
    {
        /// <summary>
        /// ISO14443A uid of the tag as byte array
        /// </summary>
        public byte[] Uid { get; private set; }

        /// <summary>
        /// ISO14443A Select AcknowledgResponse (SAK) of the tag under the RF-FIELD of the reader instance
        /// </summary>
        public byte Sak { get; private set; }

        /// <summary>
        /// Stores the caller's array reference as it is, so later changes to that array show
        /// through Uid.
        /// </summary>
        internal ISO14443A_UidSak(byte[] _uid, byte _sak)
        {
            Uid = _uid;
            Sak = _sak;
        }

        /// <summary>
        /// Indicates if further communication is needed to get specific tag type
        /// </summary>
        public bool IsFurtherCommunicationNeededToGetTagType => (Sak & 0b0011_1010) == 0;

        /// <summary>
        /// Get MIFARE<sup>®</sup> tag type of the transponder found by the reader instance
        /// </summary>
        /// <returns>Catched tag type</returns>
        public int GetTagType()
        {
            return GetTagType(null);
        }
        /// <summary>
        /// Get MIFARE<sup>®</sup> tag type of the transponder found by the reader instance
        /// </summary>
        /// <param name="_commHandler">If set, additional communication between reader instance and device will be done for determine the exact tag type</param>
        /// <returns>Catched tag type</returns>
        public int GetTagType(ICommunicationHandler _commHandler)
        {
            // SAK bits are tested in a fixed order, so the first match wins. SAK 0x0A returns 0xF7
            // because bit 1 is tested before bit 3. IsFurtherCommunicationNeededToGetTagType masks
            // exactly bits 1, 3, 4 and 5, which are the bits tested before the communication path.
            if ((Sak & 0b00000010) != 0)
                return 0xF7; //INFINEON my-d™ move NFC Smart Label

            // Bit 3 takes priority over bit 4. For example, 0x18 gives 0xC5, 0x09 gives 0xC6 and
            // 0x08 gives 0xC4.
            if ((Sak & 0b00001000) != 0)
            {
                if ((Sak & 0b00010000) != 0)
                    return 0xC5; //NXP MIFARE Classic 4K - IC MFC 197 - MIFARE® with 32768 bit (4096 Byte) of EEPROM memory
                else if ((Sak & 0b00000001) != 0)
                    return 0xC6; //NXP MIFARE Mini - IC MFC 198 - MIFARE® with 2560 bit (320 Byte) of EEPROM memory
                else
                    return 0xC4; //NXP MIFARE Classic 1K - IC MFC 196 - MIFARE® with 8192 bit (1024 Byte) of EEPROM memory
            }
            else if ((Sak & 0b00010000) != 0)
            {
                // Only reached when bit 3 is clear, so 0x11 gives 0xC8 and 0x10 gives 0xC7.
                if ((Sak & 0b00000001) != 0)
                    return 0xC8; //NXP MIFARE Plus 4K - IC MFC 200 - MIFARE® with 32768 bit (4096 Byte) of EEPROM memory
                else
                    return 0xC7; //NXP MIFARE Plus 2K - IC MFC 199 - MIFARE® with 16384 bit (2048 Byte) of EEPROM memory
            }
            else if ((Sak & 0b00100000) != 0)
            {
                return 0xC9; //NXP DESFire D421 /  D441 - IC MFC 201 - MIFARE® with 16384 bit (2048 Byte) of EEPROM memory --> Reader support ??
            }

            // With a null handler, any SAK without bits 1, 3, 4 or 5 set, such as 0x00, returns
            // 0xC0 without any reader traffic.
            if(_commHandler != null)
            {
                //Try to indentify NXP chips with more advanced options
                try  //try to activate as "new" NTAG (with GET_VERSION)
                {
                    var _ntagVersionInfo = NTAG_3000.NTAG_GetVersion(_commHandler);

                    // A null version result skips the fallback probes in the catch block and ends
                    // at 0xC0.
                    if (_ntagVersionInfo != null)
                    {
                        switch (_ntagVersionInfo.ProductSubType)
                        {
                            case 0x01:
                                switch (_ntagVersionInfo.StorageSize)
                                {
                                    case 0x0B:
                                        return 0xB6; // NXP NTAG 210
                                    case 0x0E:
                                        return 0xB7; // NXP NTAG 212
                                }
                                // An unknown StorageSize only leaves the switch, so the result
                                // falls through to 0xC0. The same applies to an unknown
                                // ProductSubType.
                                break;

                            case 0x02:
                                switch (_ntagVersionInfo.StorageSize)
                                {
                                    case 0x0F:
                                        return 0xB1; // NXP NTAG 213
                                    case 0x11:
                                        return 0xB2; // NXP NTAG 215
                                    case 0x13:
                                        return 0xB3; // NXP NTAG 216
                                }
                                break;

                            case 0x04:
                                switch (_ntagVersionInfo.StorageSize)
                                {
                                    case 0x0F:
                                        return 0xB8; // NXP NTAG 213F
                                    case 0x13:
                                        return 0xB9; // NXP NTAG 216F
                                }
                                break;

                            case 0x05:
                                switch (_ntagVersionInfo.StorageSize)
                                {
                                    case 0x13:
                                        return 0xB4; // NXP NTAG I2C 1K
                                    case 0x15:
                                        return 0xB5; // NXP NTAG I2C 2K
                                }
                                break;
                        }
                    }
                }
                catch
                {
                    // The fallback probes below run only when NTAG_GetVersion throws.
                    try  //try to activate as typ2 Tag (UL)
                    {
                        if (ISO14443A_3000.ReadUID(_commHandler) != null)
                        {
                            byte[] _getVersionBytes = { 0x1A, 0x00 };

                            byte[] _versionInfoResult = Transparent_3000.Execute(_commHandler, 0x02, 0x02, 0x02, 0x02, 0x00, 0x0A, null, _getVersionBytes);

                            // The Ultralight C result requires exactly a 9-byte answer whose first
                            // byte is 0xAF. Any other answer moves on to the NTAG 203 probe.
                            if (_versionInfoResult != null && _versionInfoResult.Length == 9 && _versionInfoResult[0] == 0xAF)
                            {
                                // Failures of these follow-up reader calls are swallowed, so 0xC1
                                // is returned whether or not they succeed.
                                try
                                {
                                    Reader_3000.ReadReaderID(_commHandler);
                                    System.Threading.Thread.Sleep(50);
                                    ISO14443A_3000.ReadUID(_commHandler);
                                }
                                catch { }
                                return 0xC1; //Mifare Ultralight C
                            }
                        }
                    }
                    catch { }

                    try  //Try to activate NTAG 203
                    {
                        // A non-null read of block 16 identifies 0xB0. A null result or an
                        // exception continues to the next step.
                        if (ISO14443A_3000.ReadBlock(_commHandler, 16) != null)
                            return 0xB0;
                    }
                    catch
                    { }

                    try
                    {
                        // Both the result and any exception of this call are ignored, and 0xC0 is
                        // returned either way.
                        ISO14443A_3000.ReadUID(_commHandler);
                    }
                    catch
                    { }
                }
            }

            return 0xC0; //Mifare Ultralight
        }

        /// <summary>
        /// Gets a string with all information of this instance
        /// </summary>
        /// <returns>string with all information</returns>
        public override string ToString()
        {
            string _s = "";
            _s += String.Format("UID: {0}", HelperFunctions.HexConverter.FromByteArray(Uid));
            _s += Environment.NewLine;
            _s += String.Format("SAK: {0:X2}", Sak);
            return _s;
        }
    }
}
