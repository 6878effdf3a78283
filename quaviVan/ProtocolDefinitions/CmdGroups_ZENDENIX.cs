/*
 * Holds the single-byte command group codes of the ZENDENIX protocol as compile-time constants,
 * with no behaviour. Protocol_ZENDENIX.GetCommandToSend writes any group byte it is given at index
 * 1, right after the length byte, so each code here must fit in one byte.
 */
namespace quaviVan.ProtocolDefinitions
{

    /// <summary>
    /// ZENDENIX protocol command groups
    /// </summary>
    internal class CmdGroups_ZENDENIX
    {
        /// <summary>
        /// Codes run without gaps from 0x00 to 0x24, then jump to 0x32 and 0x33 and to 0xF0–0xF2.
        /// No two names share a value, so a received group byte matches at most one name. A new
        /// code must be an unused value; one above 0xFF will not compile as byte.
        /// </summary>
        internal const byte APPL_STATE = 0x00,
                            SEARCH_TXP = 0x01,
                            SELECT_TXP = 0x02,
                            SEARCH_SEGMENT = 0x03,
                            WRITE = 0x04,
                            READ = 0x05,
                            MAKE_CRC = 0x06,
                            CHECK_CRC = 0x07,
                            ENVELOPE = 0x08,
                            SET_IDB = 0x09,
                            GET_IDB = 0x0A,
                            SET_PORT = 0x0B,
                            GET_PORT = 0x0C,
                            SET_BUZZER = 0x0D,
                            SET_MASTER_DATA_TIMEOUT = 0x0E,
                            ADD_MASTER_DATA = 0x0F,
                            GET_MASTER_DATA = 0x10,
                            CLEAR_MASTER_DATA = 0x11,
                            READ_AMp_DATA = 0x12,
                            WRITE_AMp_DATA = 0x13,
                            GET_INFO = 0x14,
                            ADD_SEGMENT = 0x15,
                            REMOVE_SEGMENT = 0x16,
                            SEARCH_TXP_2 = 0x17,
                            SELECT_TXP_2 = 0x18,
                            SEARCH_SEGMENT_2 = 0x19,
                            SET_USER_KEY = 0x1A,
                            GET_USER_KEY = 0x1B,
                            SELECT_USER_KEY = 0x1C,
                            CONFIG_TXP = 0x1D,
                            READ_DCF = 0x1E,
                            WRITE_DCF = 0x1F,
                            AUTHENTICATE_TXP = 0x20,
                            ENVELOPE_2 = 0x21,
                            SWITCH_FS = 0x22,
                            MIFARE = 0x23,
                            ZENDENIX_CASH = 0x24,
                            SEND_NDEF_MESSAGE = 0x32,
                            POLL_NDEF_MESSAGE = 0x33,
                            AUTH_A = 0xF0,
                            AUTH_B = 0xF1,
                            ENCRYPTED = 0xF2;
    }
}
