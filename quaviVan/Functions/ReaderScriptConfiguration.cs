using System;
using quaviVan.Utils;
using quaviVan.Functions;
using quaviVan.Functions.SubFunctions;
using quaviVan.Utils.Definitions;
using quaviVan.Interfaces;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Functions
{
    /// <summary>
    /// Static functions for script mode configuration
    /// </summary>
    public class ReaderScriptConfiguration
    {
        /// <summary>
        /// Sets the reader's script mode (DOC, SPC)
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_modeToSet">the mode to set</param>
        /// <param name="_performDeviceRestart">wait till reader performes reset</param>
        /// <returns>True on success; otherwise false.</returns>
        public static bool SetReaderMode(ICommunicationHandler _commHandler, ReaderModesEnum _modeToSet, bool _performDeviceRestart = false)
        {
            switch (_modeToSet)
            {
                // DOC mode writes 0x00 to EEPROM byte 0x1E, the value GetReaderMode reads as DOC.
                // No restart is done in this branch, even when _performDeviceRestart is true.
                case ReaderModesEnum.DOC:
                    // Stop script > necessary for direct memory writes 
                    if (Reader_v4.StopScript(_commHandler))
                    {
                        // Write value back to eeprom
                        if (Reader_3000.WriteEEPROM(_commHandler, 0x1E, 0x00))
                            return true;
                    }

                    return false;
                // Before switching to SPC, the 16 bytes of script memory at 0x1270 are read. The
                // switch is refused if they hold no visible text.
                case ReaderModesEnum.SPC:
                    byte[] result = Reader_3000.ReadEEPROM(_commHandler, 0x1270, 0x10);

                    // ensure that script bytes are not empty
                    try
                    {
                        // Any exception while converting or trimming counts as failure, so byte
                        // 0x1E is never written in that case.
                        if (string.IsNullOrEmpty(AsciiConverter.FromByteArray(result).Trim()))
                            return false;
                    }
                    catch
                    {
                        return false;
                    }

                    // Write value back to eeprom
                    if (Reader_3000.WriteEEPROM(_commHandler, 0x1E, 0x01))
                    {
                        // perform restart
                        if (_performDeviceRestart)
                            return Reader_3000.SetSleepOn(_commHandler, 1);
                        else
                            return true;
                    }
                    // This is reached only when writing 0x01 to 0x1E failed, and it ends in the
                    // false return below.
                    break;
            }

            return false;
        }

        /// <summary>
        /// Reads the reader's script mode
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <returns>The <see cref="ReaderModesEnum"/> of the reader</returns>
        public static ReaderModesEnum GetReaderMode(ICommunicationHandler _commHandler)
        {
            // Only 0x00 means DOC. Any other value at 0x1E, not just 0x01, is reported as SPC.
            if (Reader_3000.ReadEEPROM(_commHandler, 0x1E) == 0x0)
                return ReaderModesEnum.DOC;
            return ReaderModesEnum.SPC;
        }

        /// <summary>
        /// Reads the necessary data for script mode encurement
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <returns>a <see cref="ScriptModeInfo"/> with reader's start script mode configuration</returns>
        public static ScriptModeInfo GetScriptModeInfo(ICommunicationHandler _commHandler)
        {
            byte scriptMode = Reader_3000.ReadEEPROM(_commHandler, 0x1E);
            // These are the same 16 bytes at 0x1270 that SetReaderMode checks before it enables
            // SPC.
            byte[] scriptMemoryContents = Reader_3000.ReadEEPROM(_commHandler, 0x1270, 0x10);
            return new ScriptModeInfo(scriptMode, scriptMemoryContents);
        }

        /// <summary>
        /// Uploads the necessary bytes for script mode encurement
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_scriptInfo"><see cref="ScriptModeInfo"/> containing requried contents (e.g. from <see cref="GetScriptModeInfo"/>)</param>
        /// <param name="_performDeviceRestart">wait till reader performes reset</param>
        /// <returns>success</returns>
        public static bool UploadScriptModeInfo(ICommunicationHandler _commHandler, ScriptModeInfo _scriptInfo, bool _performDeviceRestart = false)
        {
            if (_scriptInfo == null)
                throw new ArgumentNullException("_scriptInfo");

            // couple of tries to set reader in doc mode
            bool readerModeSuccess = false;
            // Up to 5 attempts are made to reach DOC, because stopping the script can fail. The
            // loop ends at the first success.
            for (int i = 0; i < 5; i++)
            {
                if (SetReaderMode(_commHandler, ReaderModesEnum.DOC, false))
                {
                    readerModeSuccess = true;
                    break;
                }
            }

            if (readerModeSuccess)
            {
                // Script bytes are written only after DOC is reached, since direct memory writes
                // need the script stopped.
                if (Reader_3000.WriteBytesEEPROM(_commHandler, _scriptInfo.StartEepromAddress, _scriptInfo.ScriptMemoryContents))
                {
                    // Switching to SPC checks the script memory at 0x1270 again, so blank contents
                    // return false and leave the reader in DOC.
                    if (SetReaderMode(_commHandler, ReaderModesEnum.SPC, false))
                    {
                        // perform restart
                        if (_performDeviceRestart)
                            return Reader_3000.SetSleepOn(_commHandler, 1);
                        else
                            return true;
                    }
                }
            }

            // After a failed write or SPC switch, the reader may remain in DOC mode.
            return false;
        }
    }
}
