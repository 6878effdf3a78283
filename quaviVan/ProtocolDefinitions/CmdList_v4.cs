/*
 * Lists the v4 commands as two-byte arrays grouped by command group, plus the shared second byte
 * DEFAULT. Each array holds a command code followed by 0xFF. Codes are unique only within a group:
 * 0x10 names a different command under Reader, UHF, ZENDENIX, Script and Service, so the group
 * byte from CmdGroups_v4 must travel with the code. When an array is passed as _cmds to
 * Protocol_v4.GetCommandToSend, its two bytes follow the group byte at index 4. For example, group
 * HF (0x50) with HF_ISO15693_ReadBlock gives 0x50, 0x42, 0xFF at indices 4 to 6.
 */
namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// v4 protocol command list
    /// </summary>
    internal class CmdList_v4
    {
        /// <summary>
        /// Second byte of every command array below. In a v4 telegram it counts toward the two-byte
        /// length field like any other payload byte. static readonly fixes only each field's
        /// reference, so writing an array element changes that array for every user of the field.
        /// </summary>
        internal const byte DEFAULT = 0xFF;

        #region --- Reader command group commands 

        /// <summary>
        /// Each Reader code is CmdGroups_v4.Reader plus an offset: Reader_Baudrate is 0x10 + 0x02 =
        /// 0x12, and Reader_SpcTrigger is 0x10 + 0x34 = 0x44. Offsets mostly step by 2, except
        /// AutoHop, HoppingStep and FilterProfile at 0x0C, 0x0D and 0x0E. Each sum is a constant
        /// expression that must stay at or below 0xFF to convert to byte in the initializer.
        /// </summary>
        internal static readonly byte[] Reader_GetReaderInformation = { CmdGroups_v4.Reader, DEFAULT },
                                        Reader_Baudrate = { CmdGroups_v4.Reader + 0x02, DEFAULT },
                                        Reader_RFState = { CmdGroups_v4.Reader + 0x04, DEFAULT },
                                        Reader_Power = { CmdGroups_v4.Reader + 0x06, DEFAULT },
                                        Reader_RFFrequency = { CmdGroups_v4.Reader + 0x08, DEFAULT },
                                        Reader_Q = { CmdGroups_v4.Reader + 0x0A, DEFAULT },
                                        Reader_AutoHop = { CmdGroups_v4.Reader + 0x0C, DEFAULT },
                                        Reader_HoppingStep = { CmdGroups_v4.Reader + 0x0D, DEFAULT },
                                        Reader_FilterProfile = { CmdGroups_v4.Reader + 0x0E, DEFAULT },

                                        /// Command options as well (ex. command for show_rssi command)
                                        Reader_OptionFlag = { CmdGroups_v4.Reader + 0x10, DEFAULT },
                                        Reader_Antenna = { CmdGroups_v4.Reader + 0x12, DEFAULT },
                                        Reader_ConfigEEPROM = { CmdGroups_v4.Reader + 0x14, DEFAULT },
                                        Reader_SoftReset = { CmdGroups_v4.Reader + 0x16, DEFAULT },
                                        Reader_GetHardwareInformation = { CmdGroups_v4.Reader + 0x18, DEFAULT },
                                        Reader_DeviceOff = { CmdGroups_v4.Reader + 0x1A, DEFAULT },
                                        Reader_DataMemory = { CmdGroups_v4.Reader + 0x1C, DEFAULT },
                                        Reader_Output = { CmdGroups_v4.Reader + 0x1E, DEFAULT },
                                        Reader_Buzzer = { CmdGroups_v4.Reader + 0x20, DEFAULT },
                                        Reader_LED = { CmdGroups_v4.Reader + 0x22, DEFAULT },
                                        Reader_Display = { CmdGroups_v4.Reader + 0x24, DEFAULT },
                                        Reader_TimeDate = { CmdGroups_v4.Reader + 0x26, DEFAULT },
                                        Reader_StopScript = { CmdGroups_v4.Reader + 0x28, DEFAULT },
                                        Reader_Bluetooth = { CmdGroups_v4.Reader + 0x2A, DEFAULT },
                                        Reader_Battery = { CmdGroups_v4.Reader + 0x2C, DEFAULT },
                                        Reader_GetTrigger = { CmdGroups_v4.Reader + 0x2E, DEFAULT },
                                        Reader_AutoOffUHF = { CmdGroups_v4.Reader + 0x30, DEFAULT },
                                        Reader_GetInternalSensor = { CmdGroups_v4.Reader + 0x32, DEFAULT },
                                        Reader_SpcTrigger = { CmdGroups_v4.Reader + 0x34, DEFAULT };

        #endregion

        #region --- UHF Command group commands

        /// <summary>
        /// Most UHF codes are literals from 0x10 to 0x1E in steps of 2, plus 0xB0 and 0xC0. The
        /// three direct-command entries are instead CmdGroups_v4.SCRIPT plus 0, 2 and 4, giving
        /// 0xD0, 0xD2 and 0xD4. Only these three follow a change to SCRIPT.
        /// </summary>
        internal static readonly byte[] UHF_ReadEPC = { 0x10, DEFAULT },
                                        UHF_ReadWords = { 0x12, DEFAULT },
                                        UHF_WriteWord = { 0x14, DEFAULT },
                                        UHF_Kill = { 0x16, DEFAULT },
                                        UHF_Lock = { 0x18, DEFAULT },
                                        UHF_Access = { 0x1A, DEFAULT },
                                        UHF_BlockWrite = { 0x1C, DEFAULT },
                                        UHF_BlockErase = { 0x1E, DEFAULT },
                                        UHF_DirectCustom = { CmdGroups_v4.SCRIPT + 0x00, DEFAULT },
                                        UHF_ExtDirectCustom = { CmdGroups_v4.SCRIPT + 0x02, DEFAULT },
                                        UHF_ISO18000_6C_Direct = { CmdGroups_v4.SCRIPT + 0x04, DEFAULT },
                                        UHF_ReadTemperature = { 0xB0, DEFAULT },
                                        UHF_GetSensorUhf = { 0xC0, DEFAULT };

        #endregion

        #region --- HF Commands group command

        /// <summary>
        /// HF codes are literals from 0x20 to 0x6C, clustered by tag family: UID commands at
        /// 0x20–0x26, ROC commands at 0x30–0x32, ISO15693 commands at 0x40–0x46, sydaRel G block
        /// commands at 0x50–0x58 and sydaRel L commands at 0x60–0x6C.
        /// </summary>
        internal static readonly byte[] 
            HF_ISO15693_UID = { 0x20, DEFAULT },
            HF_sydaRel_G_UID = { 0x22, DEFAULT },
            HF_ISO14443A_UID = { 0x24, DEFAULT },
            HF_ISO14443B_UID = { 0x26, DEFAULT },
            HF_sydaRel_L_ROC = { 0x30, DEFAULT },
            HF_sydaRel_G_ROC = { 0x32, DEFAULT },
            HF_ISO15693_WriteBlock = { 0x40, DEFAULT },
            HF_ISO15693_ReadBlock = { 0x42, DEFAULT },
            HF_ISO15693_LockBlock = { 0x44, DEFAULT },
            HF_ISO15693_Transparent = { 0x46, DEFAULT },
            HF_sydaRel_G_ReadBlock = { 0x50, DEFAULT },
            HF_sydaRel_G_WriteBlock = { 0x52, DEFAULT },
            HF_sydaRel_G_ReadBlock16 = { 0x54, DEFAULT },
            HF_sydaRel_G_WriteBlock16 = { 0x56, DEFAULT },
            HF_sydaRel_G_SetLockBit = { 0x58, DEFAULT },
            HF_sydaRel_L_ReadBlock = { 0x60, DEFAULT },
            HF_sydaRel_L_WriteBlock = { 0x62, DEFAULT },
            HF_sydaRel_L_WriteConfig = { 0x64, DEFAULT },
            HF_sydaRel_L_ReadBlockI2C = { 0x66, DEFAULT },
            HF_sydaRel_L_WriteBlockI2C = { 0x68, DEFAULT },
            HF_sydaRel_L_ReadI2C = { 0x6A, DEFAULT },
            HF_sydaRel_L_WriteI2C = { 0x6C, DEFAULT };

        #endregion

        #region --- ZENDENIX

        /// <summary>
        /// ZENDENIX_Transparent resolves to SCRIPT + 0x00 = 0xD0, the same first byte as
        /// UHF_DirectCustom. The two are told apart only by the group byte sent with them.
        /// </summary>
        internal static readonly byte[] ZENDENIX_UID = { 0x10, DEFAULT },
                                        ZENDENIX_Transparent = { CmdGroups_v4.SCRIPT + 0x00, DEFAULT };

        #endregion

        #region --- Script group commands

        /// <summary>
        /// Script codes step by 2 from 0x10 to 0x32, except Script_Separator at 0x2F. It takes the
        /// odd value between Script_Replace (0x2E) and Script_BtEject (0x30), so a new entry must
        /// avoid both the even slots and 0x2F.
        /// </summary>
        internal static readonly byte[] Script_GetTrigger = { 0x10, DEFAULT },
                                        Script_Wait = { 0x12, DEFAULT },
                                        Script_Sleep = { 0x14, DEFAULT },
                                        Script_Branch = { 0x16, DEFAULT },
                                        Script_IfBranch = { 0x18, DEFAULT },
                                        Script_SetWorkingRegister = { 0x1A, DEFAULT },
                                        Script_ModifyWorkingRegister = { 0x1C, DEFAULT },
                                        Script_HostOutput = { 0x1E, DEFAULT },
                                        Script_HostIntput = { 0x20, DEFAULT },
                                        Script_ExecuteHostInput = { 0x22, DEFAULT },
                                        Script_DisplayMenu = { 0x24, DEFAULT },
                                        Script_SetSelectedMenuIndex = { 0x26, DEFAULT },
                                        Script_WriteMPC = { 0x28, DEFAULT },
                                        Script_Stack = { 0x2A, DEFAULT },
                                        Script_Convert = { 0x2C, DEFAULT },
                                        Script_Replace = { 0x2E, DEFAULT },
                                        Script_Separator = { 0x2F, DEFAULT },
                                        Script_BtEject = { 0x30, DEFAULT },
                                        Script_FindAndReplace = { 0x32, DEFAULT };
        #endregion

        #region --- Service group

        /// <summary>
        /// Service codes are the literals 0x10, 0x30, 0x50 and 0x80. The first three equal the
        /// Reader, UHF and HF bases in CmdGroups_v4 but do not reference them, so changing those
        /// bases leaves these values as they are.
        /// </summary>
        internal static readonly byte[] Service_Reader = { 0x10, DEFAULT },
                                        Service_AS3993 = { 0x30, DEFAULT },
                                        Service_CLRC663 = { 0x50, DEFAULT },
                                        Service_ZENDENIX = { 0x80, DEFAULT };

        #endregion
    }
}
