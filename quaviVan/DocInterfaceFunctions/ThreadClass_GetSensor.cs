/*
 * Polls a sensor reading on a dedicated thread and reports each outcome through an event until it
 * is stopped. The constructor captures the parent, sensor type, repeat count, delay and
 * notification mode and creates the thread. Start must then be called once to run the loop. Each
 * pass picks the scan routine from the parent's ProtocolType, raises a per-pass event, counts down
 * if a limit was given, and sleeps for the delay. When the loop ends, by the count running out or
 * by Dispose, a closing event carries the last pass's exception or null, and all subscribers are
 * dropped.
 */
using System;
using System.Threading;

using quaviVan.Functions;
using quaviVan.Utils;
using quaviVan.Utils.DeviceParameters;

namespace quaviVan.DocInterfaceFunctions
{
    internal class ThreadClass_GetSensor
    {
        #region "Class Fields"

        private volatile bool mGS_Dispose;
        private readonly DocInterfaceControl mGS_Parent;
        private readonly int mGS_SensorType;
        private readonly int mGS_DelayBetweenSearch;
        private readonly bool mGS_NotifySuccessOnly;
        private readonly Thread mGS_ThreadObject;

        internal delegate void GetSensorResultEventHandler(object sender, DocResultEventArgs _docResult);
        internal event GetSensorResultEventHandler GetSensorResultChanged_DocResult;

        /// <summary>
        /// Int32.MinValue means no limit. Only a positive repeat count replaces it, so 0 or a
        /// negative value makes the loop run until Dispose.
        /// </summary>
        private int mGS_RepeatCount = Int32.MinValue;

        #endregion "Class Fields"

        #region "Class Constructor"

        internal ThreadClass_GetSensor(DocInterfaceControl _parentInstance, int _sensorType, int _repeatCount, int _delayBetweenSearchMs, bool _notifySucessOnly)
        {
            mGS_Dispose = false;
            mGS_Parent = _parentInstance;
            mGS_SensorType = _sensorType;

            if (_repeatCount > 0) mGS_RepeatCount = _repeatCount;

            // Zero and negative delays become 0, because Thread.Sleep rejects negative values
            // other than Infinite.
            if (_delayBetweenSearchMs > 0)
                mGS_DelayBetweenSearch = _delayBetweenSearchMs;
            else
                mGS_DelayBetweenSearch = 0;

            mGS_NotifySuccessOnly = _notifySucessOnly;

            mGS_ThreadObject = new Thread(() =>
            {
                ThreadFunction_GetSensor();
            })
            { Priority = ThreadPriority.Normal, Name = "GetSensor Thread" };
        }

        #endregion "Class Constructor"

        #region "Thread Control"

        /// <summary>
        /// Only sets the volatile flag. The loop sees it at the top of the next pass, so the
        /// current scan and sleep finish first.
        /// </summary>
        internal void Dispose()
        {
            mGS_Dispose = true;
        }

        internal void Start()
        {
            mGS_ThreadObject.Start();
        }

        #endregion "Thread Control"

        #region "Thread Function"

        private void ThreadFunction_GetSensor()
        {
            Exception exceptionResult = null;
            while (!mGS_Dispose)
            {
                // With a limit of 3, passes run at counts 3, 2 and 1, and the check at 0 stops the
                // loop after three scans.
                if (mGS_RepeatCount > Int32.MinValue)
                {
                    if (mGS_RepeatCount <= 0)
                    {
                        Dispose();
                        break;
                    }
                }

                try
                {
                    TELIDSensorResultInfo _results;
                    switch (mGS_Parent.ProtocolType)
                    {
                        case SystemFamilyConstants.Protocol_3000:
                            _results = ScanTELID_3000.GetSensorData(mGS_Parent.CommunicationHandler, mGS_SensorType, 0);
                            break;
                        case SystemFamilyConstants.Protocol_v4:
                            _results = ScanTELID_v4.GetSensorData(mGS_Parent.CommunicationHandler, 0);
                            break;
                        default:
                            // An unsupported protocol throws here. The catch below handles it like
                            // any failed scan, and the loop keeps going.
                            throw new NotImplementedException("ProtocolType is not supported in this function");
                    }

                    // Success-only mode drops null results; otherwise null results are sent too.
                    if (mGS_NotifySuccessOnly)
                    {
                        if (_results != null)
                            GetSensorResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, _results));
                    }
                    else
                    {
                        GetSensorResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, _results));
                    }

                    // Cleared after a good pass, so the closing event reports a failure only if
                    // the final pass threw.
                    exceptionResult = null;
                }
                catch (Exception ex)
                {
                    exceptionResult = ex;
                    // In success-only mode the exception is not sent here; it surfaces only if
                    // this turns out to be the last pass.
                    if (!mGS_NotifySuccessOnly)
                        GetSensorResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, ex));
                }

                if (mGS_RepeatCount > Int32.MinValue)
                    mGS_RepeatCount--;

                Thread.Sleep(mGS_DelayBetweenSearch);
            }

            // Passing true sets this closing event apart from the per-pass events, which pass
            // false.
            GetSensorResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(true, exceptionResult));
            // Clearing the event releases every subscriber after the closing notification.
            GetSensorResultChanged_DocResult = null;
        }

        #endregion "Thread Function"
    }
}
