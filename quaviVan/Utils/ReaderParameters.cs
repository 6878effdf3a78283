using System;
using System.Linq;

namespace quaviVan.Utils
{
    /// <summary>
    /// Stores all known parameter of the configured device
    /// </summary>
    public class ReaderParameters
    {
        #region Public properties

        //Public\internal properties
        internal ReaderIDInfo ReaderIdInfo;
        internal HardwareInfo ReaderHwInfo;

        //Private/not usable from outside
        internal SelectedAntennaInfo UHF_AntInfo;

        #endregion

        #region Internal methods
             

        /// <summary>
        /// Returns the worst case for every selected antenna slot, with zero or no antenna
        /// selection counted as 2 slots.
        /// </summary>
        internal int GetMaxReadEpcDuration_ms()
        {
            //Minimum 2 slots if no antenna is selected!
            int _slotNumber = 2;
            if (UHF_AntInfo != null)
            {
                // For example, with Q = 4 a single slot is ceil(6.88 + 0.48 * 16 + 16 * 7.742),
                // which is ceil(138.432) = 139. With 2 slots this gives 278.
                _slotNumber = UHF_AntInfo.NumAntennaSelected;
                if (_slotNumber == 0)
                    _slotNumber = 2;
            }

            //Calculate maximum read epc time (for any number of antennas)
            return (int)(_slotNumber * Math.Ceiling(6.88 + 0.48 * (Math.Pow(2, UHF_QValue)) + ((Math.Pow(2, UHF_QValue)) * 7.742)));
        }

        #endregion

        #region Internal variables

        //Software

        internal byte UHF_QValue = 0x04;

        #endregion
    }
}
