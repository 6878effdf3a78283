/*
 * Decodes an antenna count and a bit mask of selected antennas from a byte array, and counts the
 * selected ones.
 */
namespace quaviVan.Utils
{
    public class SelectedAntennaInfo
    {
        public int NumAntennaAvailable { get; }
        public int SelectedAntennaMask { get; internal set; }

        internal SelectedAntennaInfo(byte[] _selectAntennaBytes)
        {
            NumAntennaAvailable = _selectAntennaBytes[0];
            // Bytes 1 and 2 form a little-endian mask, for example 0x05 and 0x01 give 261, with
            // bits 0, 2 and 8 set.
            SelectedAntennaMask = _selectAntennaBytes[1] + (_selectAntennaBytes[2] * 256);
        }
        
        public int NumAntennaSelected
        {
            get
            {
                int _count = 0;
                // Checks all 32 bits.
                for (int i = 0; i < 32; i++)
                {
                    if ((SelectedAntennaMask & (1 << i)) != 0)
                        ++_count;
                }
                return _count;
            }
        }
    }
}
