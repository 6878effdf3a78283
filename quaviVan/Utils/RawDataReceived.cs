/*
 * Carries one message from the receive thread with the reader ID known at that time and the local
 * time it was built, and formats both for display.
 */
using System;

namespace quaviVan.Utils
{
    public class RawDataReceived : EventArgs
    {
        public DateTime Timestamp { get; private set; }

        public int ReaderID { get; private set; }

        public string Data { get; private set; }


        internal RawDataReceived(int _readerID, string _dataReceived)
        {
            Timestamp = DateTime.Now;

            ReaderID = _readerID;
            Data = _dataReceived;
        }

        public override string ToString()
        {
            string returnValue = "";
            returnValue += string.Format("Data: {0}", Data);
            returnValue += Environment.NewLine + "\t";
            returnValue += string.Format("ReaderID: {0}", ReaderID);

            return returnValue;
        }
    }
}
