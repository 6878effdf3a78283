/*
 * Runs repeated UHF scans on a dedicated thread, raising an event for each pass with the scan
 * result or error and a closing event when the loop stops. The extra-info flag chooses between a
 * scan that adds RSSI data and a plainer one. Both return UhfScanResultInfo and are reported the
 * same way. Scans always go through the v4 scan helpers with the parent's CommunicationHandler,
 * whatever the parent's protocol. A positive repeat count limits the passes; otherwise the loop
 * runs until Dispose, and each pass ends with a sleep of the clamped delay.
 */
using System;
using System.Threading;

using quaviVan.Functions;
using quaviVan.Utils;
using quaviVan.Utils.DeviceParameters;

namespace quaviVan.DocInterfaceFunctions
{
    internal class ThreadClass_UhfScan
    {
        #region "Class Fields"

        private volatile bool mUS_Dispose;
        private readonly DocInterfaceControl mUS_Parent;
        private readonly int mUS_DelayBetweenSearch;
        private readonly bool mUS_NotifySuccessOnly;
        private readonly bool mUS_GetExtraInfo;
        private readonly Thread mUS_ThreadObject;

        internal delegate void UhfScanResultEventHandler(object sender, DocResultEventArgs _docResult);
        internal event UhfScanResultEventHandler UhfScanResultChanged_DocResult;

        /// <summary>
        /// Int32.MinValue means no limit. A repeat count of 4 gives four scans, and the check at 0
        /// then stops the loop.
        /// </summary>
        private int mUS_RepeatCount = Int32.MinValue;

        #endregion "Class Fields"

        #region "Class Constructor"

        internal ThreadClass_UhfScan(DocInterfaceControl _parentInstance, int _repeatCount, int _delayBetweenSearchMs, bool _notifySucessOnly, bool _getExtraInfo)
        {
            mUS_Dispose = false;
            mUS_Parent = _parentInstance;

            if (_repeatCount > 0) mUS_RepeatCount = _repeatCount;

            // Zero and negative delays become 0, because Thread.Sleep rejects negative values
            // other than Infinite.
            if (_delayBetweenSearchMs > 0)
                mUS_DelayBetweenSearch = _delayBetweenSearchMs;
            else
                mUS_DelayBetweenSearch = 0;

            mUS_NotifySuccessOnly = _notifySucessOnly;
            mUS_GetExtraInfo = _getExtraInfo;

            mUS_ThreadObject = new Thread(() =>
            {
                ThreadFunction_UhfScan();
            })
            { Priority = ThreadPriority.Normal, Name = "UhfScan Thread" };
        }

        #endregion "Class Constructor"

        #region "Thread Control"

        /// <summary>
        /// Only raises the volatile flag. A scan or sleep already running completes before the loop
        /// checks it.
        /// </summary>
        internal void Dispose()
        {
            mUS_Dispose = true;
        }

        internal void Start()
        {
            mUS_ThreadObject.Start();
        }

        #endregion "Thread Control"

        #region "Thread Function"

        private void ThreadFunction_UhfScan()
        {
            Exception exceptionResult = null;
            while (!mUS_Dispose)
            {
                if (mUS_RepeatCount > Int32.MinValue)
                {
                    if (mUS_RepeatCount <= 0)
                    {
                        Dispose();
                        break;
                    }
                }

                try
                {
                    if (mUS_GetExtraInfo)
                    {
                        // Get UIDs with Antennas info and RSSi
                        UhfScanResultInfo _readResult = Scan_v4.IdentifyUIIsAntRssi_UHF(mUS_Parent.CommunicationHandler, 0);

                        // Success-only mode drops null results. Otherwise a null result is sent as
                        // a normal per-pass event.
                        if (mUS_NotifySuccessOnly)
                        {
                            if (_readResult != null)
                                UhfScanResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, _readResult));
                        }
                        else
                        {
                            UhfScanResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, _readResult));
                        }
                    }
                    else
                    {
                        // Get UIDs
                        UhfScanResultInfo _readResult = Scan_v4.IdentifyUIIsAnt_UHF(mUS_Parent.CommunicationHandler, 0);

                        if (mUS_NotifySuccessOnly)
                        {
                            if (_readResult != null)
                                UhfScanResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, _readResult));
                        }
                        else
                        {
                            UhfScanResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, _readResult));
                        }
                    }

                    // Reset after each good pass, so the closing event reports an exception only
                    // from the final pass.
                    exceptionResult = null;
                }
                catch (Exception ex)
                {
                    exceptionResult = ex;
                    // Exceptions reach subscribers only when every result is wanted; both branches
                    // send the same event.
                    if (!mUS_NotifySuccessOnly)
                    {
                        if (mUS_GetExtraInfo)
                        {
                            UhfScanResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, ex));
                        }
                        else
                        {
                            UhfScanResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, ex));
                        }
                    }
                }

                if (mUS_RepeatCount > Int32.MinValue)
                    mUS_RepeatCount--;

                // With a delay of 0, Sleep(0) only yields the rest of the time slice, so the
                // reader is polled back to back.
                Thread.Sleep(mUS_DelayBetweenSearch);
            }

            // Closing event, marked by true, carrying the last pass's exception or null; the
            // subscribers are then released.
            UhfScanResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(true, exceptionResult));
            UhfScanResultChanged_DocResult = null;
        }

        #endregion "Thread Function"
    }
}
