using System;
using System.Linq;

namespace quaviVan.Utils
{
    /// <summary>
    /// This class contains information of an HF tag
    /// </summary>
    public class HF_TagInfo
    {
        /// <summary>
        /// Constructor for <see cref="HF_TagInfo"/> instances
        /// </summary>
        /// <param name="_uidBytes">IDentification number of the tag (UID) as byte array</param>
        /// <param name="_tagTypeEnumValue">Value of the <see cref="quaviVan.TAG_TYPE_BYTE"/>.EnumValue-Property</param>
        internal HF_TagInfo(byte[] _uidBytes, int _tagTypeEnumValue)
        {
            UID = _uidBytes;
            // Every case assigns all eight public fields, so none keeps its zero or null default.
            // In each listed case _itagtype equals the switch value written in hex, e.g. case 216
            // sets 0xD8. Only default stores 0x00, so the input value of an unknown tag cannot be
            // read back from the instance.
            switch (_tagTypeEnumValue)
            {
                //     NOTE: The magic number values used as clauses correspond to the TagTypeByte.EnumValue-Properties

                //PLEASE NOTE: For some tag types no exact defintion of the tagsize could be found in their data sheet. So we use 
                //             the more rounded size supported by the firm- or hardware of the reader modules. This prevents us a
                //             inaccuracies.
                //             It is still possible, to write and read data on the (real) memory end of the tag.

                // NXP - ICODE SLI             IC MFC Code 04
                case 4:
                    Name = "I-Code™ SLI";
                    Manufacturer = "NXP";
                    _imaxlength = 112;
                    _iblocklength = 4;
                    _itagtype = 0x04;
                    System = "ISO 15696 compatible";
                    // Each mask used in this switch has a single bit set (0x01, 0x02, 0x04, 0x08,
                    // 0x10, 0x40, 0x100, 0x200, 0x800) or none, so masks of different systems
                    // never share a bit when combined with OR.
                    SystemMaskValue = 0x01;
                    // The block count follows as _imaxlength / _iblocklength: here 112 / 4 = 28
                    // blocks, the same as case 216.
                    _offset = 0;
                    break;

                // NXP - ICODE SLI-X           IC MFC Code 216
                case 216:
                    Name = "I-Code™ SLI-X";
                    Manufacturer = "NXP";
                    _imaxlength = 112;
                    _iblocklength = 4;
                    _itagtype = 0xD8;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0;
                    break;

                // NXP - ICODE SLI-S           IC MFC Code 212
                case 212:
                    Name = "I-Code™ SLI-S";
                    Manufacturer = "NXP";
                    // 160 / 4 = 40 blocks, the same size as case 214.
                    _imaxlength = 160;
                    _iblocklength = 4;
                    _itagtype = 0xD4;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0;
                    break;

                // NXP - ICODE SLI-XS          IC MFC Code 214
                case 214:
                    Name = "I-Code™ SLI-XS";
                    Manufacturer = "NXP";
                    _imaxlength = 160;
                    _iblocklength = 4;
                    _itagtype = 0xD6;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0;
                    break;

                // NXP - ICODE SLI-L           IC MFC Code 213
                case 213:
                    Name = "I-Code™ SLI-L";
                    Manufacturer = "NXP";
                    // 32 / 4 = 8 blocks, the same size as case 215.
                    _imaxlength = 32;
                    _iblocklength = 4;
                    _itagtype = 0xD5;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0;
                    break;

                // NXP - ICODE SLI-XL          IC MFC Code 215
                case 215:
                    Name = "I-Code™ SLI-XL";
                    Manufacturer = "NXP";
                    _imaxlength = 32;
                    _iblocklength = 4;
                    _itagtype = 0xD7;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0;
                    break;

                case 217:
                    // NXP I-Code SLI-X2        IC Mfc Code 217
                    Name = "I-Code™ SLI-X2";
                    Manufacturer = "NXP";
                    _imaxlength = 112;
                    _iblocklength = 4;
                    _itagtype = 0xD9;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0;
                    break;


                // TEXAS INSTRUMENTS - TAG-IT   IC MFC Code 07
                case 7:
                    Name = "Tag-it";
                    Manufacturer = "Texas Instruments";
                    // 256 / 4 = 64 blocks.
                    _imaxlength = 256;
                    _iblocklength = 4;
                    _itagtype = 0x07;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0;
                    break;


                // FUJITSU - ICID-RW           IC MFC Code 08
                case 8:
                    Name = "sydaRel®-F";
                    Manufacturer = "Fujitsu";
                    // 2000 / 8 = 250 blocks of eight bytes.
                    _imaxlength = 2000;
                    _iblocklength = 8;
                    _itagtype = 0x08;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0;
                    break;


                // CALTATRA - NXP I-Code SLIX --> sydaRel SR-B, Vendor extensions for compatibility; the offset describes the displacement in the data area relative to the ISO version
                case 22:
                    Name = "sydaRel®-M";
                    Manufacturer = "caltatra";
                    _imaxlength = 288;
                    _iblocklength = 8;
                    _itagtype = 0x16;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    // 22 is 0x16. The offset 0x0D is 13 bytes; 288 / 8 = 36 blocks.
                    _offset = 0x0D;
                    break;

                // INFINEON my-d custom mode
                case 5:
                    Name = "my-D (custom-mode)";
                    Manufacturer = "infineon";
                    _imaxlength = 1000;
                    _iblocklength = 8;
                    _itagtype = 0x05;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    // Custom mode uses offset 3 with 1000 bytes in 8-byte blocks (125 blocks). ISO
                    // mode (case 245) uses offset 0 with 992 bytes in 4-byte blocks (248 blocks).
                    // The same chip therefore gets a different layout depending on which of the
                    // two values IdentifyTagISO15693Type returned.
                    _offset = 0x03;
                    break;

                case 245:
                    //INFINEON my-d ISO mode
                    Name = "my-D (ISO-mode)";
                    Manufacturer = "infineon";
                    _imaxlength = 992;
                    _iblocklength = 4;
                    _itagtype = 0xF5;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0x00;
                    break;

                case 0x36:
                    //sydaRel A Tag
                    Name = "sydaRel®-A";
                    Manufacturer = "caltatra";
                    _imaxlength = 1024;
                    _iblocklength = 4;
                    _itagtype = 0x36;
                    // A mask of 0x00 is also what default sets, so the mask alone cannot tell this
                    // type from an unknown tag.
                    SystemMaskValue = 0x00;
                    System = "sydaRel®-A";
                    _offset = 0x00;
                    break;

                // Caltatra - Q2
                case 0xFC:
                    Name = "sydaRel®-Q2";
                    Manufacturer = "caltatra";
                    // 128 / 4 = 32 blocks.
                    _imaxlength = 128;
                    _iblocklength = 4;
                    _itagtype = 0xFC;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0x00;
                    break;

                // Caltatra - Q1
                case 0xFB:
                    Name = "sydaRel®-Q1";
                    Manufacturer = "caltatra";
                    // 208 / 4 = 52 blocks.
                    _imaxlength = 208;
                    _iblocklength = 4;
                    _itagtype = 0xFB;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0x00;
                    break;

                // STM - ST25
                case 0xA0:
                    Name = "ST25";
                    Manufacturer = "STMicroelectronics";
                    _imaxlength = 256;
                    _iblocklength = 4;
                    _itagtype = 0xA0;
                    System = "ISO 15696 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0x00;
                    break;

                // ISO-14443B
                case 0xFA:
                    Name = "ISO14443B";
                    Manufacturer = "caltatra";
                    // 8192 / 32 = 256 blocks.
                    _imaxlength = 8 * 1024; // 8192
                    _iblocklength = 32;
                    _itagtype = 0xFA;
                    System = "ISO14443B";
                    SystemMaskValue = 0x0800;
                    _offset = 0x0;
                    break;

                // ISO-14443A
                case 0xF7:
                    Name = "ISO14443A";
                    Manufacturer = "NXP";
                    _imaxlength = 48;
                    _iblocklength = 4;
                    _itagtype = 0xF7;
                    System = "ISO14443A";
                    // 0x100 is shared by ISO14443A and all MIFARE and NTAG types, which also all
                    // use offset 0x4 and 4-byte blocks.
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                // Inside Contactless PicoTag 544
                case 0x12:
                    Name = "PicoTag™";
                    Manufacturer = "inside contactless";
                    // 2056 / 8 = 257 blocks.
                    _imaxlength = 2056;
                    _iblocklength = 8;
                    _itagtype = 0x12;
                    System = "PicoTag™";
                    SystemMaskValue = 0x200;
                    _offset = 0x3;
                    break;

                // Inside Contactless PicoTag 1024
                case 0xF9:
                    Name = "PicoTag™";
                    Manufacturer = "inside contactless";
                    // 4112 / 8 = 514 blocks. Name and System match case 0x12, so only _itagtype
                    // and _imaxlength tell the two apart.
                    _imaxlength = 4112;
                    _iblocklength = 8;
                    _itagtype = 0xF9;
                    System = "PicoTag™";
                    SystemMaskValue = 0x200;
                    _offset = 0x3;
                    break;

                case 0xF6:
                    Name = "sydaRel®-L";
                    Manufacturer = "caltatra";
                    _imaxlength = 32768;
                    // 32768 / 64 = 512 blocks.
                    _iblocklength = 64;
                    _itagtype = 0xF6;
                    System = "sydaRel®-L";
                    SystemMaskValue = 0x02;
                    _offset = 0x00;
                    break;

                case 0xF3:
                    // Name, System and mask match case 0xF8. This type has 2000 bytes (125 blocks
                    // of 16), while 0xF8 has 4000 (250 blocks), so go by _itagtype, not Name.
                    Name = "sydaRel®-G";
                    Manufacturer = "caltatra";
                    _imaxlength = 2000;
                    _iblocklength = 16;
                    _itagtype = 0xF3;
                    System = "sydaRel®-G";
                    SystemMaskValue = 0x08;
                    _offset = 0x00;
                    break;

                // NXP - ICODE UID             IC MFC Code 65
                case 0x41:
                    Name = "I-Code™ UID";
                    Manufacturer = "NXP";
                    // Memory and block length are both 12, so the whole area is one block.
                    _imaxlength = 12;
                    _iblocklength = 12;
                    _itagtype = 0x41;
                    System = "ISO 15693 compatible";
                    SystemMaskValue = 0x01;
                    _offset = 0x00;
                    break;

                case 0xF0:
                    //sydaRel®-D
                    Name = "sydaRel®-D";
                    Manufacturer = "caltatra";
                    // 2080 / 16 = 130 blocks.
                    _imaxlength = 2080;
                    _iblocklength = 16;
                    _itagtype = 0xF0;
                    System = "sydaRel®-D";
                    SystemMaskValue = 0x04;
                    _offset = 0x00;
                    break;

                case 0xF2:
                    //sydaRel®-N
                    Name = "sydaRel®-N";
                    Manufacturer = "caltatra";
                    // Memory and block length are both 0, here and in case 0xF4, so a block count
                    // computed by division would divide by zero for these two types.
                    _imaxlength = 0;
                    _iblocklength = 0;
                    _itagtype = 0xF2;
                    System = "sydaRel®-N";
                    SystemMaskValue = 0x10;
                    _offset = 0x00;
                    break;

                case 0xF8:
                    Name = "sydaRel®-G";
                    Manufacturer = "caltatra";
                    _imaxlength = 4000;
                    _iblocklength = 16;
                    _itagtype = 0xF8;
                    System = "sydaRel®-G";
                    _offset = 0x00;
                    SystemMaskValue = 0x08;
                    break;

                case 0xF4:
                    //Zendenix Prime
                    Name = "ZENDENIX® Prime";
                    Manufacturer = "ZENDENIX® Identsystems";
                    _imaxlength = 0;
                    _iblocklength = 0;
                    _itagtype = 0xF4;
                    System = "ZENDENIX® Prime UID";
                    SystemMaskValue = 0x40;
                    _offset = 0x00;
                    break;

                //NXP MIFARE Ultralight - contactless controller with 1024 bit (128 Byte) of EEPROM memory
                case 0xC0:
                    Name = "MIFARE® Ultralight";
                    Manufacturer = "NXP";
                    // 48 / 4 = 12 blocks, the same geometry as case 0xF7.
                    _imaxlength = 48;
                    _iblocklength = 4;
                    _itagtype = 0xC0;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xC1:
                    //NXP MIFARE Ultralight C - contactless controller with 1536 bit (192 Byte) of EEPROM memory
                    Name = "MIFARE® Ultralight C";
                    Manufacturer = "NXP";
                    _imaxlength = 144;  //NOTE: This is not correct, but as we cannot read/write the last 2 block above 200h, this will be okay! Otherwise R/W-exceptions could be thrown there...
                    _iblocklength = 4;
                    _itagtype = 0xC1;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xC4:
                    //NXP MIFARE Classic 1K - IC MFC 196 - contactless MIFARE with 8192 bit (1024 Byte) of EEPROM memory
                    Name = "MIFARE® Classic 1K";
                    Manufacturer = "NXP";
                    // 1024 / 4 = 256 blocks.
                    _imaxlength = 1024; //Possible with Reader A
                    _iblocklength = 4;
                    _itagtype = 0xC4;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xC5:
                    //NXP MIFARE Classic 4K - IC MFC 197 - contactless MIFARE with 32768 bit (4096 Byte) of EEPROM memory
                    Name = "MIFARE® Classic 4K";
                    Manufacturer = "NXP";
                    _imaxlength = 4096; //Possible with Reader A
                    _iblocklength = 4;
                    _itagtype = 0xC5;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xC9:
                    //NXP MIFARE Desfire 2K - IC MFC 201 - contactless MIFARE with 16384 bit (2048 Byte) of EEPROM memory
                    Name = "MIFARE® DESFire® 2K";
                    Manufacturer = "NXP";

                    _imaxlength = 2048; //Only possible with Reader A!
                    _iblocklength = 4;
                    _itagtype = 0xC9;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xCA:
                    //NXP DESFire D441   IC MFC 202 - contactless MIFARE with 32768 bit (4096 Byte) of EEPROM memory
                    Name = "MIFARE® DESFire® 4K";
                    Manufacturer = "NXP";
                    _imaxlength = 4096; //Only possible with Reader A
                    _iblocklength = 4;
                    _itagtype = 0xCA;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xCB:
                    //NXP DESFire D641   IC MFC 203 - contactless MIFARE with 65536 bit (8192 Byte) of EEPROM memory
                    Name = "MIFARE® DESFire® 8K";
                    Manufacturer = "NXP";
                    _imaxlength = 8192; //Only possible with Reader A
                    _iblocklength = 4;
                    _itagtype = 0xCB;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xC6:
                    //NXP MIFARE Mini - IC MFC 198 - contactless MIFARE with 2560 bit (320 Byte) of EEPROM memory
                    Name = "MIFARE® Mini";
                    Manufacturer = "NXP";
                    _imaxlength = 320; //Possible with Reader A
                    _iblocklength = 4;
                    _itagtype = 0xC6;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xC7:
                    //NXP MIFARE Plus 2K - IC MFC 199 - contactless MIFARE with 16384 bit (2048 Byte) of EEPROM memory
                    Name = "MIFARE® Plus 2K";
                    Manufacturer = "NXP";
                    _imaxlength = 2048; //Possible with Reader A
                    _iblocklength = 4;
                    _itagtype = 0xC7;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xC8:
                    //NXP MIFARE Plus 4K - IC MFC 200 - contactless MIFARE with 32768 bit (4096 Byte) of EEPROM memory
                    Name = "MIFARE® Plus 4K";
                    Manufacturer = "NXP";
                    _imaxlength = 4096; //Possible with Reader A
                    _iblocklength = 4;
                    _itagtype = 0xC8;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xC2:
                    //NXP MIFARE Standard 1K - IC MFC 194 - contactless MIFARE with 8192 bit (1024 Byte) of EEPROM memory
                    Name = "MIFARE® Standard 1K";
                    Manufacturer = "NXP";
                    _imaxlength = 1024; //Possible with Reader A
                    _iblocklength = 4;
                    _itagtype = 0xC2;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xC3:
                    //NXP MIFARE Standard 4K - IC MFC 195 - contactless MIFARE with 32768 bit (4096 Byte) of EEPROM memory
                    Name = "MIFARE® Standard 4K";
                    Manufacturer = "NXP";
                    _imaxlength = 4096; //Possible with Reader A
                    _iblocklength = 4;
                    _itagtype = 0xC3;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xB0:
                    //NXP NTAG 203
                    Name = "NTAG® 203";
                    Manufacturer = "NXP";
                    _imaxlength = 144;
                    _iblocklength = 4;
                    _itagtype = 0xB0;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xB6:
                    //NXP NTAG 210
                    Name = "NTAG® 210";
                    Manufacturer = "NXP";
                    _imaxlength = 48;
                    _iblocklength = 4;
                    _itagtype = 0xB6;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xB7:
                    //NXP NTAG 212
                    Name = "NTAG® 212";
                    Manufacturer = "NXP";
                    _imaxlength = 128;
                    _iblocklength = 4;
                    _itagtype = 0xB7;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xB1:
                    //NXP NTAG 213
                    Name = "NTAG® 213";
                    Manufacturer = "NXP";
                    _imaxlength = 144;
                    _iblocklength = 4;
                    _itagtype = 0xB1;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xB8:
                    //NXP NTAG 213F
                    Name = "NTAG® 213F";
                    Manufacturer = "NXP";
                    _imaxlength = 144;
                    _iblocklength = 4;
                    _itagtype = 0xB8;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xB2:
                    //NXP NTAG 215
                    Name = "NTAG® 215";
                    Manufacturer = "NXP";
                    // 504 / 4 = 126 blocks.
                    _imaxlength = 504;
                    _iblocklength = 4;
                    _itagtype = 0xB2;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xB3:
                    //NXP NTAG 216
                    Name = "NTAG® 216";
                    Manufacturer = "NXP";
                    // 888 / 4 = 222 blocks. Cases 0xB9 and 0xB4 use the same size.
                    _imaxlength = 888;
                    _iblocklength = 4;
                    _itagtype = 0xB3;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xB9:
                    //NXP NTAG 216F
                    Name = "NTAG® 216F";
                    Manufacturer = "NXP";
                    _imaxlength = 888;
                    _iblocklength = 4;
                    _itagtype = 0xB9;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xB4:
                    //NXP NTAG I2C 1K
                    Name = "NTAG® I2C 1K";
                    Manufacturer = "NXP";
                    _imaxlength = 888;
                    _iblocklength = 4;
                    _itagtype = 0xB4;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                case 0xB5:
                    //NXP NTAG I2C 2K
                    Name = "NTAG® I2C 2K";
                    Manufacturer = "NXP";
                    // 1776 / 4 = 444 blocks, twice the I2C 1K size.
                    _imaxlength = 1776;
                    _iblocklength = 4;
                    _itagtype = 0xB5;
                    System = "MIFARE®";
                    SystemMaskValue = 0x100;
                    _offset = 0x4;
                    break;

                // Default or rather unknown tag
                default:
                    Name = "Unknown";
                    Manufacturer = "";
                    _imaxlength = 0;  // in Byte
                    // Block length stays 4 while memory is 0, so a division gives 0 blocks rather
                    // than failing.
                    _iblocklength = 4;
                    _itagtype = 0x00;
                    System = "Unknown";
                    SystemMaskValue = 0x00;
                    _offset = 0x00;
                    break;
            }
        }

        /// <summary>
        /// IDentification number of the tag (UID) as byte array
        /// </summary>
        public readonly byte[] UID;

        //NOTE: The const fields does not have auto properties to avoid the comparison of 2 objects with these identical fields

        /// <summary>
        /// The type of tag
        /// </summary>
        public readonly int _itagtype;

        /// <summary>
        /// Maximal length of memory of the tag
        /// </summary>
        public readonly int _imaxlength;

        /// <summary>
        /// Size of a memory block of the tag
        /// </summary>
        public readonly int _iblocklength;

        //NOTE: This variable will not used near now but it is planned
        private readonly int _itagsystem;

        //NOTE: This variable will not used near now but it is planned
        private readonly int _ixtraparam;

        /// <summary>
        /// Offset describes the displacement in the data area relative to the ISO version
        /// </summary>
        public readonly int _offset;

        /// <summary>
        /// Manufacturer of the tag
        /// </summary>
        public readonly string Manufacturer;
        
        /// <summary>
        /// Name of the tag
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Tag system
        /// </summary>
        public readonly string System;

        /// <summary>
        /// Mask for software reference of used tag system
        /// </summary>
        public readonly uint SystemMaskValue;

        /// <summary>
        /// Gets a string with all information of this instance
        /// </summary>
        /// <returns>string with all information</returns>
        public override string ToString()
        {
            string s = "UID: " + HelperFunctions.HexConverter.FromByteArray(UID);
            // global:: is needed because the field named System hides the System namespace inside
            // this class.
            s += global::System.Environment.NewLine + "Tag Parameters:";
            s += global::System.Environment.NewLine + "   Manufacturer: " + Manufacturer;
            s += global::System.Environment.NewLine + "   Tag Type: " + Name;
            s += global::System.Environment.NewLine + "   Tag System: " + System;
            // Prints 0 Bytes for unknown tags and for types 0xF2 and 0xF4.
            s += global::System.Environment.NewLine + "   Memory(RW): " + _imaxlength + " Bytes";
            return s;
        }

        /// <summary>
        /// Maps an ISO 15693 UID to a value for the constructor. Index 6 is always read and index 7
        /// only for code 0x05, so the array needs at least 7 bytes, and 8 on that path. Every value
        /// returned here has its own constructor case, so this never leads to the Unknown entry.
        /// </summary>
        internal static int IdentifyTagISO15693Type(byte[] _uid, bool _invertUid = false)
        {
            // Array.Reverse works in place. With _invertUid set, the caller's array stays reversed
            // after the call, and a second call with true reverses it back.
            if (_invertUid)
                Array.Reverse(_uid);

            switch (_uid[6])
            {
                case 0x02:
                    return 0xA0;
                case 0x04:
                    // NXP Tag
                    if (_uid[5] == 0x01)
                    {
                        // Bits 3 and 4 of byte 4 give a value from 0 to 3. Example: byte 4 = 0x10
                        // gives 0x10 & 0x18 = 0x10, and shifted right by 3 that is 2, so SLI-X.
                        // The value 3 has no case and drops to the generic NXP result below.
                        switch ((_uid[4] & 0x18) >> 3)
                        {
                            case 0x00:
                                return 0x04;  // ICODE SLI     IC MFC Code 04
                            case 0x01:
                                return 0xD9;  // ICODE SLI-X2  IC MFC Code 217
                            case 0x02:
                                return 0xD8;  // ICODE SLI-X   IC MFC Code 216
                        }
                    }
                    else if (_uid[5] == 0x02)
                    {
                        // Only zero selects SLI-S; every other value of byte 4 gives SLI-XS.
                        switch (_uid[4])
                        {
                            case 0:
                                return 0xD4;  // ICODE SLI-S IC MFC Code 212
                            default:
                                return 0xD6;  // ICODE SLI-XS  IC MFC Code 214
                        }
                    }
                    else if (_uid[5] == 0x03)
                    {
                        switch (_uid[4])
                        {
                            case 0:
                                return 0xD5;  // ICODE SLI-L IC MFC Code 213
                            default:
                                return 0xD7;  // ICODE SLI-XL  IC MFC Code 215
                        }
                    }
                    // Reached when byte 5 is outside 1 to 3, or when the bit value is 3. C# does
                    // not allow falling into the next case, so this return is required.
                    return 0x04;  // Unknown NXP Tag
                case 0x05:
                    // INFINEON Tag
                    if (_uid[7] == 0x60)
                        return 0x05;  // my-D custom mode
                    // Checked after byte 7. Byte 7 = 0x60 always gives custom mode, and the global
                    // flag forces custom mode for every other Infineon UID. ISO mode results only
                    // when both checks fail.
                    if (GlobalParameters.MyD_CustomModeEnabled)
                        return 0x05;  // my-D custom mode
                    return 0xF5;  // my-D ISO mode
                case 0x07:
                    // TI Tag
                    return 0x07;  // TI TAG-it HF ICODE 256
                case 0x08:
                    // FUJITSU Tag
                    return 0x08;  // FUJITSU sydaRel-F ICODE 2000
                case 0x16:
                    // Bits 2 to 6 of byte 5 give a value from 0 to 31. Example: byte 5 = 0x24
                    // shifts to 9 and gives 0xFC, and 0x28 shifts to 10 and gives 0xFB. Any other
                    // value gives 0x16.
                    switch ((_uid[5] >> 2) & 0x1F)
                    {
                        //caltatra
                        case 0x09:
                            return 0xFC;
                        case 0x0A:
                            return 0xFB;
                        default:
                            return 0x16;
                    }
                case 0x36:
                    // sydaRel A Tag
                    return 0x36;
                // Unknown manufacturer codes fall back to Tag-it rather than 0, which would select
                // the constructor's Unknown entry.
                default: // Class 1 and unknown UID
                    return 0x07;  // TI TAG-it HF ICODE 256
            }
        }

    }
}
