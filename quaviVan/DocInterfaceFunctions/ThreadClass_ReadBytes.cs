/*
 * Reads a byte range from a tag on a dedicated thread, retrying until data comes back, the attempt
 * limit runs out, or Dispose is called. A non-null result ends the loop at once with a completion
 * event carrying the tag, page, start offset and data. Null results and exceptions lead straight
 * to another attempt, with no delay between attempts. If the loop ends without data, the
 * completion event carries a result with null data plus the last exception caught, if any.
 */
using System;
using System.Threading;

using quaviVan.Functions;
using quaviVan.Utils;
using quaviVan.Utils.DeviceParameters;

namespace quaviVan.DocInterfaceFunctions
{
    internal class ThreadClass_ReadBytes
    {
        #region "Class Fields"

        private volatile bool mRB_Dispose;
        private readonly DocInterfaceControl mRB_Parent;
        private readonly byte[] mRB_TagID;
        private readonly int mRB_Page;
        private readonly int mRB_From;
        private readonly int mRB_Length;
        private readonly Thread mRB_ThreadObject;

        internal delegate void ReadResultEventHandler(object sender, DocResultEventArgs _docResult);
        internal event ReadResultEventHandler ReadBytesCompleted_DocResult;

        /// <summary>
        /// Int32.MinValue means unlimited retries. A maxTryCount of 3 allows three attempts before
        /// the check at 0 stops the loop.
        /// </summary>
        private int mRB_TryCount = Int32.MinValue;

        #endregion "Class Fields"

        #region "Class Constructor"

        internal ThreadClass_ReadBytes(DocInterfaceControl _parentInstance, byte[] _tagID, int _page, int _from, int _length, int _maxTryCount)
        {
            mRB_Dispose = false;
            mRB_Parent = _parentInstance;
            mRB_TagID = _tagID;
            mRB_Page = _page;
            mRB_From = _from;
            mRB_Length = _length;
            if (_maxTryCount > 0) mRB_TryCount = _maxTryCount;

            mRB_ThreadObject = new Thread(() =>
            {
                ThreadFunction_ReadBytes();
            })
            { Priority = ThreadPriority.Normal, Name = "ReadBytes Thread" };
        }

        #endregion "Class Constructor"

        #region "Thread Control"

        internal void Dispose()
        {
            mRB_Dispose = true;
        }

        internal void Start()
        {
            mRB_ThreadObject.Start();
        }

        #endregion "Thread Control"

        #region "Thread Function"

        private void ThreadFunction_ReadBytes()
        {
            Exception exceptionResult = null;
            while (!mRB_Dispose)
            {
                if (mRB_TryCount > Int32.MinValue)
                {
                    if (mRB_TryCount <= 0)
                    {
                        Dispose();
                        break;
                    }
                }

                try
                {
                    // A null return counts as a failed attempt and is retried.
                    var readDataResult = mRB_Parent.ReadBytes(mRB_TagID, mRB_Page, mRB_From, mRB_Length, 0);
                    if (readDataResult != null)
                    {
                        ReadBytesCompleted_DocResult?.Invoke(this, new DocResultEventArgs(true, new ReadBytesResultInfo(mRB_TagID, mRB_Page, mRB_From, readDataResult)));
                        // Subscribers are released before returning, so the failure event below is
                        // never also raised.
                        ReadBytesCompleted_DocResult = null;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Later attempts do not clear this. An exception from an earlier try can still
                    // appear in the failure event even if the later tries only returned null.
                    exceptionResult = ex;
                }

                if (mRB_TryCount > Int32.MinValue)
                    mRB_TryCount--;
            }

            // If there is an exception, the result is failed and the details are passed in the exception
            ReadBytesCompleted_DocResult?.Invoke(this, new DocResultEventArgs(true, new ReadBytesResultInfo(mRB_TagID, mRB_Page, mRB_From, null), exceptionResult));
            // Releases subscribers after the single completion event.
            ReadBytesCompleted_DocResult = null;
        }

        #endregion "Thread Function"
    }
}
