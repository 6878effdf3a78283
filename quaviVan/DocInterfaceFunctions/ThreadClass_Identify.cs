/*
 * Repeatedly identifies tags on a dedicated thread, raising an event for each pass and a closing
 * event when the loop ends. The read-parameters flag chooses between two parent calls.
 * IdentifyAndTagDetails has its result wrapped in HfScanTagDetailsResultInfo, and Identify has its
 * result cast to HfScanResultInfo. Only a positive repeat count limits the passes, and negative
 * delays become 0. Dispose stops the loop after the current pass, and Start must be called once
 * after construction.
 */
using System;
using System.Threading;

using quaviVan.Functions;
using quaviVan.Utils;
using quaviVan.Utils.DeviceParameters;

namespace quaviVan.DocInterfaceFunctions
{
    internal class ThreadClass_Identify
    {
        #region "Class Fields"

        private volatile bool mI_Dispose;
        private readonly DocInterfaceControl mI_Parent;
        private readonly int mI_DelayBetweenSearch;
        private readonly bool mI_NotifySuccessOnly;
        private readonly bool mI_ReadTagParameters;
        private readonly Thread mI_ThreadObject;

        internal delegate void IdentifyResultEventHandler(object sender, DocResultEventArgs _docResult);
        internal event IdentifyResultEventHandler IdentifyResultChanged_DocResult;

        /// <summary>
        /// Int32.MinValue means unlimited. A repeat count of 2 gives two passes before the check at
        /// 0 stops the loop.
        /// </summary>
        private int mI_RepeatCount = Int32.MinValue;

        #endregion "Class Fields"

        #region "Class Constructor"

        internal ThreadClass_Identify(DocInterfaceControl _parentInstance, int _repeatCount, int _delayBetweenSearchMs, bool _notifySucessOnly, bool _readTagParameters)
        {
            mI_Dispose = false;
            mI_Parent = _parentInstance;

            if (_repeatCount > 0) mI_RepeatCount = _repeatCount;

            if (_delayBetweenSearchMs > 0)
                mI_DelayBetweenSearch = _delayBetweenSearchMs;
            else
                mI_DelayBetweenSearch = 0;

            mI_NotifySuccessOnly = _notifySucessOnly;
            mI_ReadTagParameters = _readTagParameters;

            mI_ThreadObject = new Thread(() =>
            {
                ThreadFunction_Identify();
            })
            { Priority = ThreadPriority.Normal, Name = "Identify Thread" };
        }

        #endregion "Class Constructor"

        #region "Thread Control"

        /// <summary>
        /// Sets a volatile flag that is read at the top of each pass; it does not interrupt a scan
        /// or sleep already in progress.
        /// </summary>
        internal void Dispose()
        {
            mI_Dispose = true;
        }

        internal void Start()
        {
            mI_ThreadObject.Start();
        }

        #endregion "Thread Control"

        #region "Thread Function"

        private void ThreadFunction_Identify()
        {
            Exception exceptionResult = null;
            while (!mI_Dispose)
            {
                if (mI_RepeatCount > Int32.MinValue)
                {
                    if (mI_RepeatCount <= 0)
                    {
                        Dispose();
                        break;
                    }
                }

                try
                {
                    if (mI_ReadTagParameters)
                    {
                        // In success-only mode a null result is skipped. Otherwise a wrapper is
                        // built around whatever came back, null included.
                        var _readResult = mI_Parent.IdentifyAndTagDetails(0);

                        if (mI_NotifySuccessOnly)
                        {
                            if (_readResult != null)
                                IdentifyResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, new HfScanTagDetailsResultInfo(_readResult)));
                        }
                        else
                        {
                            IdentifyResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, new HfScanTagDetailsResultInfo(_readResult)));
                        }
                    }
                    else
                    {
                        var _readResult = mI_Parent.Identify(0);

                        if (mI_NotifySuccessOnly)
                        {
                            // The type test also skips non-null results of any other type in
                            // success-only mode.
                            if (_readResult != null && _readResult is HfScanResultInfo)
                                IdentifyResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, (HfScanResultInfo)_readResult));
                        }
                        else
                        {
                            // Casting null yields null. A non-null result of another type makes
                            // the cast throw, and the catch below reports it.
                            IdentifyResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, (HfScanResultInfo)_readResult));
                        }
                    }

                    // Reset after each good pass, so the closing event carries only an exception
                    // from the final pass.
                    exceptionResult = null;
                }
                catch (Exception ex)
                {
                    exceptionResult = ex;
                    // Exceptions reach subscribers only when all results are wanted; both branches
                    // send the same event.
                    if (!mI_NotifySuccessOnly)
                    {
                        if (mI_ReadTagParameters)
                        {
                            IdentifyResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, ex));
                        }
                        else
                        {
                            IdentifyResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, ex));
                        }
                    }
                }

                if (mI_RepeatCount > Int32.MinValue)
                    mI_RepeatCount--;

                // A zero delay makes Sleep(0) only yield, so passes run back to back.
                Thread.Sleep(mI_DelayBetweenSearch);
            }

            // The true flag marks the closing event, and the next line releases the subscribers.
            IdentifyResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(true, exceptionResult));
            IdentifyResultChanged_DocResult = null;
        }

        #endregion "Thread Function"
    }
}
