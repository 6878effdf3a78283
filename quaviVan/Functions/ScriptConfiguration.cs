using quaviVan.Functions.SubFunctions;
using quaviVan.Interfaces;
using quaviVan.Utils;
using quaviVan.Utils.Definitions;
using quaviVan.Utils.HelperFunctions;
using System;
using System.Linq;


namespace quaviVan.Functions
{
    /// <summary>
    /// Class providing script configuration functions for the reader.
    /// </summary>
    public class ScriptConfiguration
    {
        /// <summary>
        /// Sets the reader's mode.
        /// </summary>
        /// <param name="_commHandler">The handler for the communication device. For instance, a COM-Port instance which implements the ICommunicationHandler interface.</param>
        /// <param name="_modeToSet">The mode to set.</param>
        /// <param name="_performDeviceReset">(Optional) Determines if a reset should be performed if needed.</param>
        /// <returns>True, if the mode could be set; otherwise, false.</returns>
		public static bool SetReaderMode(ICommunicationHandler _commHandler, ReaderModesEnum _modeToSet, bool _performDeviceReset = false)
        {
            // Only DOC and SPC are handled. Any other mode value falls through to return false
            // without touching the device.
            switch (_modeToSet)
            {
                // EEPROM byte 30 holds the mode flag: this branch writes 0, and GetReaderMode
                // reads any non-zero value as SPC. The script is stopped before the flag is
                // cleared; if stopping fails, the flag is left as it was.
                case ReaderModesEnum.DOC:
                    {
                        // Stop the script
                        if (Reader_v4.StopScript(_commHandler))
                        {
                            // We must stop the script first!
                            if (Reader_3000.WriteEEPROM(_commHandler, 30, 0))
                            {
                                return true;
                            }
                        }

                        break;
                    }

                // SPC is refused unless the 16 bytes at 0x1270 convert to non-blank text, so the
                // flag is never set to 1 over an empty script area.
                case ReaderModesEnum.SPC:
                    {
                        // Ensure that there is data at the start address! Otherwise, the reader device will crash.
                        var scriptStartBytes = Reader_3000.ReadEEPROM(_commHandler, 0x1270, 16);

                        // Only the conversion and the blank check are guarded. An exception thrown
                        // by ReadEEPROM itself is not caught here and reaches the caller.
                        try
                        {
                            if (string.IsNullOrEmpty(AsciiConverter.FromByteArray(scriptStartBytes).Trim()))
                            {
                                return false; // Error!
                            }
                        }
                        catch
                        {
                            return false; // Error!
                        }

                        // The flag is written only after the start area has passed the check
                        // above.
                        if (Reader_3000.WriteEEPROM(_commHandler, 30, 1))
                        {
                            // Script mode is on - We have to perform a sleep command to apply the changed mode.
                            if (_performDeviceReset)
                            {
                                // Without a reset, true only means the flag was written.
                                return Reader_3000.SetSleepOn(_commHandler, 1);
                            }

                            return true;
                        }

                        break;
                    }
            }

            return false;
        }
		
		
        /// <summary>
		/// Gets the current reader's operating mode.
		/// </summary>
		/// <param name="_commHandler">The handler for the communication device. For instance, a COM-Port instance which implements the ICommunicationHandler interface.</param>
		/// <returns>The current reader mode.</returns>
		public static ReaderModesEnum GetReaderMode(ICommunicationHandler _commHandler)
		{
			// Are we in SPC mode or DOC mode?
            var spcMode = Reader_3000.ReadEEPROM(_commHandler, 30) != 0;

            if (spcMode)
            {
                return ReaderModesEnum.SPC;
            }
            else
            {
                return ReaderModesEnum.DOC;
            }
		}


        /// <summary>
        /// Gets the script mode information for the current script.
        /// </summary>
        /// <param name="_commHandler">The handler for the communication device. For instance, a COM-Port instance which implements the ICommunicationHandler interface.</param>
        /// <returns>An instance of <c>ScriptModeInfo</c> containing the mode value and the script start data read from the device.</returns>
        public static ScriptModeInfo GetScriptModeInfo(ICommunicationHandler _commHandler)
        {
            // The raw flag byte is passed on unmapped, whereas GetReaderMode collapses every
            // non-zero value to SPC.
            var spcMode = Reader_3000.ReadEEPROM(_commHandler, 30);

            // Read script mode information from the device
            var scriptStartBytes = Reader_3000.ReadEEPROM(_commHandler, 0x1270, 16);

            return new ScriptModeInfo(spcMode, scriptStartBytes);
        }
		
        
        /// <summary>
		/// Uploads script mode info to the reader and switches it into SPC mode.
        /// </summary>
        /// <param name="_commHandler">The handler for the communication device. For instance, a COM-Port instance which implements the ICommunicationHandler interface.</param>
        /// <param name="_scriptInfo">The script mode information.</param>
        /// <param name="_performDeviceReset">(Optional) Determines if a reset should be performed if needed.</param>
        /// <returns>True, if the script mode info could be uploaded and the mode was set; otherwise, false.</returns>
	    /// <remarks>
        /// In case the device reset is disabled but needed to perform the required operations, an error will be returned.
        /// If uploading the script info fails, the device remains in DOC mode.
        /// </remarks>
        public static bool UploadScriptModeInfo(ICommunicationHandler _commHandler, ScriptModeInfo _scriptInfo, bool _performDeviceReset = false)
        {
            if (_scriptInfo == null)
            {
                throw new ArgumentNullException("_scriptInfo");
            }

            bool operationSuccessful = false;

            // Switching to DOC is tried up to five times. If every try fails, nothing is written
            // and false is returned.
            for (int i = 0; i < 5; i++)
            {
                if(SetReaderMode(_commHandler, ReaderModesEnum.DOC))
                {
                    operationSuccessful = true;
                    break;
                }
            }

            if(!operationSuccessful)
            {
                return operationSuccessful;
            }

            // The script contents must be written before the switch to SPC, because SetReaderMode
            // refuses SPC while the start area is blank. SetReaderMode is called without the reset
            // flag; the reset is issued separately below.
            if (Reader_3000.WriteBytesEEPROM(_commHandler, _scriptInfo.StartEepromAddress, _scriptInfo.ScriptMemoryContents))
            {
                if(SetReaderMode(_commHandler, ReaderModesEnum.SPC))
                {
                    if (_performDeviceReset)
                    {
                        return Reader_3000.SetSleepOn(_commHandler, 1);
                    }

                    return false;
                }

                return false;
            }

            return false;
        }
    }
}
