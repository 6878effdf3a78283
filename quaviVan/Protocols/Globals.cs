namespace quaviVan.Protocols
{
    /// <summary>
    /// Values shared by all protocol telegrams
    /// </summary>
    internal static class Globals
    {
        /// <summary>
        /// Smallest sequence number. 1 and 2 are not used: ProtocolCheck tells a leading sequence number
        /// from the protocol IDs (1 = 3000 protocol, 2 = v4 protocol) by the first received byte
        /// </summary>
        private const byte SEQ_NUM_MIN = 3;

        /// <summary>
        /// Lock for the sequence number
        /// </summary>
        private static readonly object mSeqNumLock = new object();

        /// <summary>
        /// Current sequence number
        /// </summary>
        private static byte mSeqNum = SEQ_NUM_MIN;

        /// <summary>
        /// Sequence number of the last command sent (expected in its answer)
        /// </summary>
        internal static byte SeqNum
        {
            // Read without the lock. Another thread may increment between sending a command and
            // checking its answer.
            get { return mSeqNum; }
        }

        /// <summary>
        /// Sets the next sequence number (3..255, after 255 it starts again with 3)
        /// </summary>
        internal static void IncrementSeqNum()
        {
            // The lock makes the compare and the increment one step, so two threads cannot both
            // wrap or skip a number.
            lock (mSeqNumLock)
            {
                // Wraps 255 to 3 instead of overflowing to 0, so 0, 1 and 2 are never used as
                // sequence numbers.
                if (mSeqNum == byte.MaxValue)
                {
                    mSeqNum = SEQ_NUM_MIN;
                }
                else
                {
                    mSeqNum++;
                }
            }
        }
    }
}
