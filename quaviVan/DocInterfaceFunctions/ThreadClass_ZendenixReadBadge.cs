/*
 * Repeatedly reads a personal badge identifier on a dedicated thread, raising an event for each
 * pass and a closing event when the loop ends. Each pass sends the parent's CommunicationHandler
 * and SystemMask to the badge scan helper. Only a positive repeat count limits the passes, and
 * negative delays become 0. Dispose takes effect at the top of the next pass. Start must be called
 * once after construction to begin.
 */
using System;
using System.Threading;

using quaviVan.Functions;
using quaviVan.Utils;
using quaviVan.Utils.DeviceParameters;

namespace quaviVan.DocInterfaceFunctions
{
    internal class ThreadClass_ZendenixReadBadge
    {
        #region "Class Fields"

        private volatile bool mZRB_Dispose;
        private readonly DocInterfaceControl mZRB_Parent;
        private readonly int mZRB_DelayBetweenSearch;
        private readonly bool mZRB_NotifySuccessOnly;
        private readonly Thread mZRB_ThreadObject;

        internal delegate void ZendenixReadBadgeResultEventHandler(object sender, DocResultEventArgs _docResult);
        internal event ZendenixReadBadgeResultEventHandler ZendenixReadBadgeResultChanged_DocResult;

        /// <summary>
        /// Int32.MinValue means unlimited. A repeat count of 5 gives five reads, and the check at 0
        /// then stops the loop.
        /// </summary>
        private int mZRB_RepeatCount = Int32.MinValue;

        #endregion "Class Fields"

        #region "Class Constructor"

        internal ThreadClass_ZendenixReadBadge(DocInterfaceControl _parentInstance, int _repeatCount, int _delayBetweenSearchMs, bool _notifySucessOnly)
        {
            mZRB_Dispose = false;
            mZRB_Parent = _parentInstance;

            if (_repeatCount > 0) mZRB_RepeatCount = _repeatCount;

            if (_delayBetweenSearchMs > 0)
                mZRB_DelayBetweenSearch = _delayBetweenSearchMs;
            else
                mZRB_DelayBetweenSearch = 0;

            mZRB_NotifySuccessOnly = _notifySucessOnly;

            mZRB_ThreadObject = new Thread(() =>
            {
                ThreadFunction_ZendenixReadBadge();
            })
            { Priority = ThreadPriority.Normal, Name = "ZendenixReadBadge Thread" };
        }

        #endregion "Class Constructor"

        #region "Thread Control"

        /// <summary>
        /// Sets the volatile flag checked at the top of each pass; the current read and sleep still
        /// finish.
        /// </summary>
        internal void Dispose()
        {
            mZRB_Dispose = true;
        }

        internal void Start()
        {
            mZRB_ThreadObject.Start();
        }

        #endregion "Thread Control"

        #region "Thread Function"

        private void ThreadFunction_ZendenixReadBadge()
        {
            Exception exceptionResult = null;
            while (!mZRB_Dispose)
            {
                if (mZRB_RepeatCount > Int32.MinValue)
                {
                    if (mZRB_RepeatCount <= 0)
                    {
                        Dispose();
                        break;
                    }
                }

                try
                {
                    // The parent's SystemMask is read again on every pass, so a change to it
                    // affects the next read.
                    PersonalBadgeResultInfo _readResult = Scan_ZENDENIX.IdentifyPersonalBadgeID(mZRB_Parent.CommunicationHandler, mZRB_Parent.SystemMask, 0);

                    // Success-only mode skips null results; otherwise nulls are sent as ordinary
                    // per-pass events.
                    if (mZRB_NotifySuccessOnly)
                    {
                        if (_readResult != null)
                            ZendenixReadBadgeResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, _readResult));
                    }
                    else
                    {
                        ZendenixReadBadgeResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, _readResult));
                    }

                    // Cleared after a good read, so the closing event reports only a failure from
                    // the last pass.
                    exceptionResult = null;
                }
                catch (Exception ex)
                {
                    exceptionResult = ex;
                    // In success-only mode the exception is not sent here and surfaces only if
                    // this was the final pass.
                    if (!mZRB_NotifySuccessOnly)
                        ZendenixReadBadgeResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, ex));
                }

                if (mZRB_RepeatCount > Int32.MinValue)
                    mZRB_RepeatCount--;

                // A delay of 0 makes Sleep(0) just yield, so reads follow each other without
                // pause.
                Thread.Sleep(mZRB_DelayBetweenSearch);
            }

            // The closing event, flagged true, is sent once; clearing the event afterwards
            // releases every subscriber.
            ZendenixReadBadgeResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(true, exceptionResult));
            ZendenixReadBadgeResultChanged_DocResult = null;
        }

        #endregion "Thread Function"
    }
}
