/*
 * Decodes heartbeat bytes into a reader ID and a battery status, stamped with local creation time
 * and the script name. Null input or fewer than 3 bytes throws; battery status needs at least 12
 * bytes and is otherwise UNKNOWN.
 */
using System;

namespace quaviVan.Utils
{
    public class ReaderHeartbeat : EventArgs
    {
        public DateTime Timestamp { get; private set; }

        public int ReaderID { get; private set; }

        public BatStatus BatteryStatus { get; private set; }

        public string ScriptName { get; private set; }


        internal ReaderHeartbeat(byte[] _heartbeatBytes, string _scriptName = null)
        {
            Timestamp = DateTime.Now;

            if (_heartbeatBytes == null)
            {
                throw new ArgumentNullException("_heartbeatBytes");
            }

            if (_heartbeatBytes.Length >= 3)
            {
                // Little-endian 24-bit ID from bytes 0 to 2, e.g. 01 02 03 gives 1 + 2*256 +
                // 3*65536 = 197121.
                ReaderID = _heartbeatBytes[0] + _heartbeatBytes[1] * 256 + _heartbeatBytes[2] * 65536;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Not enough Heartbeat bytes received");
            }

            if (_scriptName != null)
            {
                ScriptName = _scriptName;
            }
            else
            {
                ScriptName = "";
            }


            if (_heartbeatBytes.Length > 11)
            {
                int measActv = ((_heartbeatBytes[9] & 0xFF) + (_heartbeatBytes[8] & 0xFF) * 256);
                int measDone = (_heartbeatBytes[11] & 0xFF);
                measDone += (_heartbeatBytes[10] & 0xFF) * 256;
                // Bytes 8-9 and 10-11 are big-endian counts, and the second is scaled by 1.15;
                // e.g. 1100 over 1000 gives 1100 / 1150 * 100 = 95.7, PERFECT, while 1000 over
                // 1000 gives 87.0, MEDIUM.
                double batPercent = (measActv / (measDone * 1.15)) * 100;

                if (batPercent > 100)
                {
                    batPercent = 100;
                }

                // A zero second count makes the division infinite or NaN, so it is tested first
                // and mapped to UNKNOWN.
                if (measDone == 0)
                {
                    BatteryStatus = BatStatus.UNKNOWN;
                }
                else if (batPercent > 95)
                {
                    BatteryStatus = BatStatus.PERFECT;
                }
                else if (batPercent > 90)
                {
                    BatteryStatus = BatStatus.GOOD;
                }
                else if (batPercent > 86)
                {
                    BatteryStatus = BatStatus.MEDIUM;
                }
                else
                {
                    BatteryStatus = BatStatus.LOW;
                }
            }
            else
            {
                BatteryStatus = BatStatus.UNKNOWN;
            }
        }

        public override string ToString()
        {
            string returnValue = "";

            returnValue += string.Format("Reader ID: {0}", ReaderID);
            returnValue += Environment.NewLine;
            returnValue += string.Format("Bat Status: {0}", BatteryStatus);
            // The constructor never leaves ScriptName null, so this line is always added.
            if (ScriptName != null)
            {
                returnValue += Environment.NewLine;
                returnValue += string.Format("Script Name: {0}", ScriptName);
            }

            return returnValue;
        }
    }
}
