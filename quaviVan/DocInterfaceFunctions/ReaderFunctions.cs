/*
 * Exposes reader mode, script mode, custom memory, and general and Bluetooth configuration
 * operations for one parent control by forwarding each call to a static helper. Every method reads
 * the parent's CommunicationHandler at the moment it is called and passes it on. The object keeps
 * no state of its own beyond the parent reference. The custom memory calls also pass the parent's
 * ProtocolType along. Results and failures come straight back from the helpers; nothing here
 * checks, retries or converts them.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

using quaviVan.Functions;
using quaviVan.Utils;
using quaviVan.Utils.DeviceParameters;

namespace quaviVan.DocInterfaceFunctions
{
    public class ReaderFunctions
    {
        #region "Parent Reference"

        /// <summary>
        /// Set once in the constructor; every operation reaches the device through this parent.
        /// </summary>
        private readonly DocInterfaceControl mRF_Parent;

        /// <summary>
        /// Internal, so only code in this assembly can create the wrapper and tie it to a parent.
        /// </summary>
        internal ReaderFunctions(DocInterfaceControl _parentInstance)
        {
            mRF_Parent = _parentInstance;
        }

        #endregion "Parent Reference"

        #region "Script Parameters and Reader Mode"

        public Utils.Definitions.ReaderModesEnum GetReaderMode()
        {
            return ReaderScriptConfiguration.GetReaderMode(mRF_Parent.CommunicationHandler);
        }

        /// <summary>
        /// The optional reset flag is forwarded unchanged, defaulting to no reset.
        /// </summary>
        public bool SetReaderMode(Utils.Definitions.ReaderModesEnum _modeToSet, bool _performDeviceReset = false)
        {
            return ReaderScriptConfiguration.SetReaderMode(mRF_Parent.CommunicationHandler, _modeToSet, _performDeviceReset);
        }

        public ScriptModeInfo GetScriptModeInfo()
        {
            return ReaderScriptConfiguration.GetScriptModeInfo(mRF_Parent.CommunicationHandler);
        }

        public bool UploadScriptModeInfo(ScriptModeInfo _scriptInfo, bool _performDeviceReset = false)
        {
            return ReaderScriptConfiguration.UploadScriptModeInfo(mRF_Parent.CommunicationHandler, _scriptInfo, _performDeviceReset);
        }

        /// <summary>
        /// Runs the synchronous upload on a thread-pool thread through Task.Run, so a caller can
        /// await it without blocking. The device exchange is the same one UploadScriptModeInfo
        /// performs.
        /// </summary>
        public async Task<bool> UploadScriptModeInfoAsync(ScriptModeInfo _scriptInfo, bool _performDeviceReset = false)
        {
            return await Task.Run(() =>
            {
                return UploadScriptModeInfo(_scriptInfo, _performDeviceReset);
            });
        }
        #endregion "Script Parameters and Reader Mode"

        #region "Personalization"

        public byte[] ReadCustomMemory()
        {
            return ReaderPersonalization.ReadCustomMemory(mRF_Parent.CommunicationHandler, mRF_Parent.ProtocolType);
        }

        /// <summary>
        /// The bytes are forwarded as given; this method does no length or null check on them.
        /// </summary>
        public bool WriteCustomMemory(byte[] _customBytes)
        {
            return ReaderPersonalization.WriteCustomMemory(mRF_Parent.CommunicationHandler, _customBytes, mRF_Parent.ProtocolType);
        }

        #endregion "Personalization"

        #region "Configuration - General and Bluetooth"

        public GeneralParameters ReadGeneralParameters()
        {
            return ReaderConfiguration.ReadGeneralParameters(mRF_Parent.CommunicationHandler);
        }

        public bool WriteGeneralParameters(GeneralParameters _param)
        {
            return ReaderConfiguration.WriteGeneralParameters(mRF_Parent.CommunicationHandler, _param);
        }

        public BluetoothParameters ReadBluetoothParameters()
        {
            return ReaderConfiguration.ReadBluetoothParameters(mRF_Parent.CommunicationHandler);
        }

        public bool WriteBluetoothParameters(BluetoothParameters _param)
        {
            return ReaderConfiguration.WriteBluetoothParameters(mRF_Parent.CommunicationHandler, _param);
        }

        #endregion "Configuration - General and Bluetooth"
    }
}
