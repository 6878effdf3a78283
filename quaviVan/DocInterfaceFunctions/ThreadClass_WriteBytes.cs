/*
 * Writes a byte array to a tag on a dedicated thread, retrying until the write reports success,
 * the attempt limit runs out, or Dispose is called. Success raises a completion event that echoes
 * the tag, page, start offset and written bytes, then the thread returns at once. A false return
 * or an exception leads straight to another attempt, with no delay between attempts. If the loop
 * ends without success, the completion event carries a failed result with null data plus the last
 * exception caught, if any.
 */
using System;
using System.Threading;

using quaviVan.Functions;
using quaviVan.Utils;
using quaviVan.Utils.DeviceParameters;

namespace quaviVan.DocInterfaceFunctions
{
    internal class ThreadClass_WriteBytes
    {
        #region "Class Fields"

        private volatile bool mWB_Dispose;
        private readonly DocInterfaceControl mWB_Parent;
        private readonly byte[] mWB_TagID;
        private readonly int mWB_Page;
        private readonly int mWB_From;
        private readonly byte[] mWB_DataBytes;
        private readonly Thread mWB_ThreadObject;

        internal delegate void WriteResultEventHandler(object sender, DocResultEventArgs _docResult);
        internal event WriteResultEventHandler WriteBytesCompleted_DocResult;

        /// <summary>
        /// Int32.MinValue means unlimited retries. A maxTryCount of 2 allows two attempts before
        /// the check at 0 stops the loop.
        /// </summary>
        private int mWB_TryCount = Int32.MinValue;

        #endregion "Class Fields"

        #region "Class Constructor"

        internal ThreadClass_WriteBytes(DocInterfaceControl _parentInstance, byte[] _tagID, int _page, int _from, byte[] _dataBytes, int _maxTryCount)
        {
            mWB_Dispose = false;
            mWB_Parent = _parentInstance;
            mWB_TagID = _tagID;
            mWB_Page = _page;
            mWB_From = _from;
            mWB_DataBytes = _dataBytes;
            if (_maxTryCount > 0) mWB_TryCount = _maxTryCount;

            mWB_ThreadObject = new Thread(() =>
            {
                ThreadFunction_WriteBytes();
            })
            { Priority = ThreadPriority.Normal, Name = "WriteBytes Thread" };
        }

        #endregion "Class Constructor"

        #region "Thread Control"

        internal void Dispose()
        {
            mWB_Dispose = true;
        }

        internal void Start()
        {
            mWB_ThreadObject.Start();
        }

        #endregion "Thread Control"

        #region "Thread Function"

        private void ThreadFunction_WriteBytes()
        {
            Exception exceptionResult = null;
            while (!mWB_Dispose)
            {
                if (mWB_TryCount > Int32.MinValue)
                {
                    if (mWB_TryCount <= 0)
                    {
                        Dispose();
                        break;
                    }
                }

                try
                {
                    // A false return counts as a failed attempt and is retried immediately.
                    if (mWB_Parent.WriteBytes(mWB_TagID, mWB_Page, mWB_From, mWB_DataBytes, false, 0))
                    {
                        WriteBytesCompleted_DocResult?.Invoke(this, new DocResultEventArgs(true, new WriteBytesResultInfo(mWB_TagID, mWB_Page, mWB_From, true, mWB_DataBytes)));
                        // Subscribers are released before returning, so the failure event below is
                        // never also raised.
                        WriteBytesCompleted_DocResult = null;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Later attempts do not clear this. An exception from an earlier try can
                    // appear in the failure event even when the later tries just returned false.
                    exceptionResult = ex;
                }

                if (mWB_TryCount > Int32.MinValue)
                    mWB_TryCount--;
            }

            // If there is an exception, the result is failed and the details are passed in the exception
            WriteBytesCompleted_DocResult?.Invoke(this, new DocResultEventArgs(true, new WriteBytesResultInfo(mWB_TagID, mWB_Page, mWB_From, false, null), exceptionResult));
            // Releases subscribers after the single completion event.
            WriteBytesCompleted_DocResult = null;
        }

        #endregion "Thread Function"
    }
}
