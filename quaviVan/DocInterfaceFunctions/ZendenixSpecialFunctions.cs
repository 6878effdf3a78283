/*
 * Reads personal badge IDs through the parent DocInterfaceControl, using its communication handler
 * and SystemMask. A read is either one blocking call to Scan_ZENDENIX or a background thread whose
 * results reach callers through the parent's DocResultChanged event. Starting a thread first
 * disposes the parent's threads and this object's own.
 */
namespace quaviVan.DocInterfaceFunctions
{
	using Utils;

	public class ZendenixSpecialFunctions
	{
		private readonly DocInterfaceControl mZSF_Parent;

		private ThreadClass_ZendenixReadBadge mReadBadgeThread;


		internal ZendenixSpecialFunctions(DocInterfaceControl _parentInstance)
		{
			this.mZSF_Parent = _parentInstance;
		}


		~ZendenixSpecialFunctions()
		{
			// Dispose all running threads
			DisposeThreads();
		}






		public PersonalBadgeResultInfo ReadPersonalBadgeID(int _maxScanTimeMs = 1000)
		{
			return quaviVan.Functions.Scan_ZENDENIX.IdentifyPersonalBadgeID(
									this.mZSF_Parent.CommunicationHandler,
									this.mZSF_Parent.SystemMask,
									_maxScanTimeMs);
		}


		public PersonalBadgeResultInfo ReadPersonalBadgeID(byte[] _UID, int _maxScanTimeMs = 1000)
		{
			return quaviVan.Functions.Scan_ZENDENIX.IdentifyPersonalBadgeID(
									this.mZSF_Parent.CommunicationHandler,
									this.mZSF_Parent.SystemMask,
									_UID,
									_maxScanTimeMs);
		}





		internal void DisposeThreads()
		{
			if (this.mReadBadgeThread != null)
			{
				this.mReadBadgeThread.Dispose();
				this.mReadBadgeThread = null;
			}
		}






		public void StartReadPersonalBadgeID(int _repeatCount, int _delayBetweenSearchMs, bool _notifySucessOnly)
		{
			// Dispose any threads which was running
			this.mZSF_Parent.DisposeThreads();
			DisposeThreads();

			this.mReadBadgeThread = new ThreadClass_ZendenixReadBadge(
									this.mZSF_Parent,
									_repeatCount,
									_delayBetweenSearchMs,
									_notifySucessOnly);

			// Results go through the parent's forwarder, which re-raises them as DocResultChanged
			// and ignores exceptions thrown by subscribers.
			this.mReadBadgeThread.ZendenixReadBadgeResultChanged_DocResult += this.mZSF_Parent.DocResultChanged_EventHandler;
			// Subscribed before Start so the thread's first result is not missed.
			this.mReadBadgeThread.Start();
		}
	}
}
