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

        private volatile bool mLRB_Dispose;
        private readonly DocInterfaceControl mLRB_Parent;
        private readonly int mLRB_DelayBetweenSearch;
        private readonly bool mLRB_NotifySuccessOnly;
        private readonly Thread mLRB_ThreadObject;

        internal delegate void ZendenixReadBadgeResultEventHandler(object sender, DocResultEventArgs _docResult);
        internal event ZendenixReadBadgeResultEventHandler ZendenixReadBadgeResultChanged_DocResult;

        private int mLRB_RepeatCount = Int32.MinValue;

        #endregion "Class Fields"

        #region "Class Constructor"

        internal ThreadClass_ZendenixReadBadge(DocInterfaceControl _parentInstance, int _repeatCount, int _delayBetweenSearchMs, bool _notifySucessOnly)
        {
            mLRB_Dispose = false;
            mLRB_Parent = _parentInstance;

            if (_repeatCount > 0) mLRB_RepeatCount = _repeatCount;

            if (_delayBetweenSearchMs > 0)
                mLRB_DelayBetweenSearch = _delayBetweenSearchMs;
            else
                mLRB_DelayBetweenSearch = 0;

            mLRB_NotifySuccessOnly = _notifySucessOnly;

            mLRB_ThreadObject = new Thread(() =>
            {
                ThreadFunction_ZendenixReadBadge();
            })
            { Priority = ThreadPriority.Normal, Name = "ZendenixReadBadge Thread" };
        }

        #endregion "Class Constructor"

        #region "Thread Control"

        internal void Dispose()
        {
            mLRB_Dispose = true;
        }

        internal void Start()
        {
            mLRB_ThreadObject.Start();
        }

        #endregion "Thread Control"

        #region "Thread Function"

        private void ThreadFunction_ZendenixReadBadge()
        {
            Exception exceptionResult = null;
            while (!mLRB_Dispose)
            {
                if (mLRB_RepeatCount > Int32.MinValue)
                {
                    if (mLRB_RepeatCount <= 0)
                    {
                        Dispose();
                        break;
                    }
                }

                try
                {
                    PersonalBadgeResultInfo _readResult = Scan_ZENDENIX.IdentifyPersonalBadgeID(mLRB_Parent.CommunicationHandler, mLRB_Parent.SystemMask, 0);

                    if (mLRB_NotifySuccessOnly)
                    {
                        if (_readResult != null)
                            ZendenixReadBadgeResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, _readResult));
                    }
                    else
                    {
                        ZendenixReadBadgeResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, _readResult));
                    }

                    exceptionResult = null;
                }
                catch (Exception ex)
                {
                    exceptionResult = ex;
                    if (!mLRB_NotifySuccessOnly)
                        ZendenixReadBadgeResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(false, ex));
                }

                if (mLRB_RepeatCount > Int32.MinValue)
                    mLRB_RepeatCount--;

                Thread.Sleep(mLRB_DelayBetweenSearch);
            }

            ZendenixReadBadgeResultChanged_DocResult?.Invoke(this, new DocResultEventArgs(true, exceptionResult));
            ZendenixReadBadgeResultChanged_DocResult = null;
        }

        #endregion "Thread Function"
    }
}
