using System;
using System.Net;
using System.Text;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Protocols
{
    /// <summary>
    /// LAN protocol specifikacion
    /// </summary>
    internal class Protocol_LAN
    {
        /// <summary>
        /// Builds command from given data.
        /// </summary>
        /// <param name="_remoteEP">Remote IP address</param>
        /// <param name="_localEP">Local IP address. Call should make sure it matches the remote address. Check done in multiple places</param>
        /// <param name="_cmdName">Command name. If null, is resolved based on the sending (1st) byte</param>
        /// <param name="_pcanCmdBytes">Command to send</param>
        /// <returns>Ascii byte string to send</returns>
        internal static byte[] GetCommandToSend(IPEndPoint _remoteEP, IPEndPoint _localEP, string _cmdName, byte[] _pcanCmdBytes)
        {
            // Ports go local first, remote second, matching the string overload's parameter order.
            return GetCommandToSend(_remoteEP.Address.ToString(), _localEP.Address.ToString(), _localEP.Port.ToString(), _remoteEP.Port.ToString(), _cmdName, _pcanCmdBytes);
        }

        /// <summary>
        /// Builds command from given data.
        /// </summary>
        /// <param name="_remoteIpAddr">Remote IP address</param>
        /// <param name="_localIpAddr">Local IP address. Call should make sure it matches the remote address. Check done in multiple places</param>
        /// <param name="_localPort">Local port</param>
        /// <param name="_remotePort">Remote port</param>
        /// <param name="_cmdName">Command name. If null, is resolved based on the sending (1st) byte</param>
        /// <param name="_pcanCmdBytes">Command to send</param>
        /// <returns>Ascii byte string to send</returns>
        internal static byte[] GetCommandToSend(IPAddress _remoteIpAddr, IPAddress _localIpAddr, int _localPort, int _remotePort, string _cmdName, byte[] _pcanCmdBytes)
        {
            return GetCommandToSend(_remoteIpAddr.ToString(), _localIpAddr.ToString(), _localPort.ToString(), _remotePort.ToString(), _cmdName, _pcanCmdBytes);
        }

        /// <summary>
        /// Builds command from given data.
        /// </summary>
        /// <param name="_remoteIpAddr">Remote IP address</param>
        /// <param name="_localIpAddr">Local IP address. Call should make sure it matches the remote address. Check done in multiple places</param>
        /// <param name="_localPort">Local port number as string</param>
        /// <param name="_remotePort">Remote port number as string</param>
        /// <param name="_cmdName">Command name. If null, is resolved based on the sending (1st) byte</param>
        /// <param name="_pcanCmdBytes">Command to send</param>
        /// <returns>Ascii byte string to send</returns>
        internal static byte[] GetCommandToSend(string _remoteIpAddr, string _localIpAddr, string _localPort, string _remotePort, string _cmdName, byte[] _pcanCmdBytes)
        {
            // Only the payload is checked; a null IP string throws NullReferenceException below,
            // while a null port string just leaves its field empty.
            if (_pcanCmdBytes == null) throw new ArgumentNullException();

            // Record layout: remoteIP;localIP;localPort;remotePort;name;digitCount;hex;timestamp,
            // then CR. For payload {0x12, 0xFF} the count field is 4.
            string cmdStr = "";
            cmdStr += _remoteIpAddr.ToString() + ";";
            cmdStr += _localIpAddr.ToString() + ";";
            cmdStr += _localPort + ";";
            cmdStr += _remotePort + ";";
            if (_cmdName != null) cmdStr += _cmdName;
            // The separator is written even when the name is null, so the field count stays at
            // eight.
            cmdStr += ";";
            cmdStr += string.Format("{0};", _pcanCmdBytes.Length * 2 /* length of cmd string in digits*/);
            cmdStr += HexConverter.FromByteArray(_pcanCmdBytes) + ";";
            // No separator after the timestamp; the CR alone ends the record, and the receiver
            // cuts at the first CR.
            cmdStr += (ToRecordTimeStr(DateTime.Now));
            cmdStr += "\r";

            return AsciiConverter.ToByteArray(cmdStr);
        }

        /// <summary>
        /// Reads Ascii byte string and validates the information being received
        /// </summary>
        /// <param name="_receivedBytes">Ascii byte string received</param>
        /// <param name="_localEndPoint">Local IP address and port number we are expecting answer to</param>
        /// <param name="_remoteEndPoint">Remote IP address and port number the answer should come from</param>
        /// <param name="_localPcanAddr">Local PCAN address being used</param>
        /// <param name="_remotePcanAddr">Remote PCAN address being used</param>
        /// <param name="_skipSeqNumCheck">Defines if the sequence number check in v4 protocol should be skipped or not</param>
        /// <returns></returns>
        internal static byte[] GetAnswerBytes(byte[] _receivedBytes, IPEndPoint _localEndPoint, IPEndPoint _remoteEndPoint, uint _localPcanAddr, uint _remotePcanAddr, bool _skipSeqNumCheck)
        {
            //Find the separator
            int cr_idx = Array.IndexOf(_receivedBytes, (byte)'\r');

            // No CR gives -1 and a CR at index 0 gives an empty record; both return null. Bytes
            // after the first CR are ignored.
            if (cr_idx <= 0) { return null; }

            byte[] answerBytes = new byte[cr_idx];
            Array.Copy(_receivedBytes, answerBytes, answerBytes.Length);
            string[] answerStrings = AsciiConverter.FromByteArray(answerBytes).Split(';');

            //Verify locat and remote adresses
            if (answerStrings.Length >= 7)
            {
                // Fields mirror the send layout: a reply names our end in fields 0 and 3 and the
                // peer in fields 1 and 2. Fields 4 and 5 are not checked.
                if (CheckIp(_localEndPoint, answerStrings[0], answerStrings[3]) &&
                   CheckIp(_remoteEndPoint, answerStrings[1], answerStrings[2]))
                {
                    // Field 6 is the hex payload, handed on with the PCAN addresses and the
                    // sequence-check flag.
                    return Protocol_PCAN.GetAnswerBytes(HexConverter.ToByteArray(answerStrings[6]), _localPcanAddr, _remotePcanAddr, _skipSeqNumCheck);
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the IP address and port number to comparing against what is expected
        /// </summary>
        /// <param name="_ipToCheck">What do we expect</param>
        /// <param name="_ipAddr">What address we got</param>
        /// <param name="_portNum">What port we got</param>
        /// <returns>True if matches, false if doesn't</returns>
        private static bool CheckIp(IPEndPoint _ipToCheck, string _ipAddr, string _portNum)
        {
            // Compares text, not parsed values: the peer must write address and port exactly as
            // IPAddress.ToString and int.ToString do, so port "080" never matches 80.
            if (_ipToCheck.Address.ToString().CompareTo(_ipAddr) == 0)
            {
                return _ipToCheck.Port.ToString().CompareTo(_portNum) == 0;
            }

            return false;
        }

        /// <summary>
        /// Converts input data to output as specified in DACH specifications
        /// </summary>
        /// <param name="_input"></param>
        /// <returns></returns>
        private static string ToRecordTimeStr(DateTime _input)
        {
            // Local time minus UTC, e.g. 2 h at UTC+02:00; a zero offset adds no suffix.
            TimeSpan offset = (_input - _input.ToUniversalTime());
            string retVal = "";
            // 17 UTC digits: year, month, day, hour, minute, second, millisecond.
            retVal += _input.ToUniversalTime().ToString("yyyyMMddHHmmssfff");
            if (!(offset.Hours == 0 && offset.Minutes == 0))
            {
                // Suffix is hhmm of the offset: ".0200" for UTC+02:00, "-0500" for UTC-05:00, with
                // minutes taken as absolute values.
                if (offset.Hours > 0)
                {
                    retVal += string.Format(".{0:00}{1:00}", offset.Hours, offset.Minutes);
                }
                else
                {
                    retVal += string.Format("-{0:00}{1:00}", Math.Abs(offset.Hours), Math.Abs(offset.Minutes));
                }
            }

            return retVal;
        }
    }
}
