using System;
using System.Threading.Tasks;

namespace quaviVan
{
	using Utils;
	using DocInterfaceFunctions;

	/// <summary>
	/// Class representing connection to sydaRel HF Reader over one of supported communication protocols and using correct tag detection library.
	/// </summary>
	public class DocInterfaceControl
	{
		// private variables
		private int mProtocolType;

		private ThreadClass_Identify mIdentifyThread;
		private ThreadClass_ReadBytes mReadBytesThread;
		private ThreadClass_WriteBytes mWriteBytesThread;
		private ThreadClass_UhfScan mUhfScanThread;
		private ThreadClass_GetSensor mGetSensorThread;


		#region Interface types

		/// <summary>
		/// Reader interfaces the DOC control is used with
		/// </summary>
		public static class DocInterface
		{
			/// <summary>
			/// Interface types by the reader's frequency (same numbers as SystemFamilyConstants.Interface_*)
			/// </summary>
			public enum InterfaceTypes
			{
				/// <summary>HF reader, 13.56 MHz</summary>
				HF_CRR33001 = SystemFamilyConstants.Interface_1356,
				/// <summary>UHF reader, 868 MHz</summary>
				UHF_CRR41001 = SystemFamilyConstants.Interface_868
			}
		}

		#endregion // Interface types



		#region EventHandlers

		public delegate void DocResultEventHandler(object sender, DocResultEventArgs _docResult);
		// Object will invole this event when any bunch of data from background process is finished (ProcessInProgress = false)
		public event DocResultEventHandler DocResultChanged;

		// delegate for InitializeCompletedEvent
		public delegate void InitializeCompletedEventHandler(object _sender, bool _portOpen);
		// Object will invoke this event when asynchronous version of Initialize() function is finished
		public event InitializeCompletedEventHandler InitializeCompleted;

		#endregion // EventHandlers



		#region Properties

		public Interfaces.ICommunicationHandler CommunicationHandler { get; private set; }


		/// <summary>
		/// Forwards to the handler and does not show whether a reader answered; only Initialize or
		/// InitializeCompleted report that.
		/// </summary>
		public bool IsInitialized
		{
			get { return CommunicationHandler.IsOpen; }
		}


		public bool IsInitializing
		{
			get { return CommunicationHandler.IsOpening; }
		}


		public int InterfaceType { get; private set; }
		public int ProtocolType
		{
			get { return mProtocolType; }
			set
			{
				// Baudrate is set on the handler before the protocol is stored. It is 115200 for
				// ZENDENIX and 57600 for every other value, including unknown ones.
				if (value == SystemFamilyConstants.Protocol_ZENDENIX) CommunicationHandler.Baudrate = 115200;
				else CommunicationHandler.Baudrate = 57600;
				mProtocolType = value;
			}
		}


		/// <summary>
		/// Holds the SystemMask passed to the HF calls; the v4 (UHF) paths do not use it.
		/// </summary>
		private readonly DocInterfaceFunctions.Parameters_DocInterfaceControl mParams_sydaRelFunctions = new Parameters_DocInterfaceControl();

		public UInt32 SystemMask
		{
			get { return mParams_sydaRelFunctions.mSystemMask; }
			set { mParams_sydaRelFunctions.mSystemMask = value; }
		}


		public static string LibraryVersion
		{
			get
			{
				// assemlby version of this library
				string libVer = typeof(DocInterfaceControl).Assembly.GetName().Version.ToString();
				libVer = libVer.Substring(0, libVer.LastIndexOf("."));

				return libVer + " (quaviVan: " + quaviVan.Version.LibraryVersion + ")";
			}
		}

		#endregion // Properties




		#region Constructor and destructor

		public DocInterfaceControl(Utils.InterfaceCommunicationSettings _commSettings,
                                   int _interfaceType,
                                   int _protocolType = -1) : this(_commSettings.InitCommHandler(), _interfaceType, _protocolType) { }

		public DocInterfaceControl(Interfaces.ICommunicationHandler _commHandler,
								   int _interfaceType,
								   int _protocolType = -1)
		{
			this.CommunicationHandler = _commHandler ?? throw new ArgumentNullException("_commHandler");

			// Attach function which is triggered after OpenPort function is completed
			this.CommunicationHandler.OpenPortThreadFinished += this.CommunicationHandler_OpenPortThreadFinished;

			// set interface type and protocol interface automatically if possible
			InterfaceType = _interfaceType;
			// Zero or a negative value selects the protocol from the interface type. For an
			// unknown interface type the setter is never called, so ProtocolType stays 0 and the
			// handler's Baudrate is left untouched. Every protocol switch then throws
			// NotImplementedException, and ReadReaderID returns null.
			if (_protocolType > 0)
			{
				ProtocolType = _protocolType;
			}
			else
			{
				switch (_interfaceType)
				{
					case SystemFamilyConstants.Interface_868: ProtocolType = SystemFamilyConstants.Protocol_v4; break;
					case SystemFamilyConstants.Interface_1356: ProtocolType = SystemFamilyConstants.Protocol_3000; break;
					default: break;
				}
			}

			// initialize local functions
			this.ReaderFunctions = new DocInterfaceFunctions.ReaderFunctions(this);
			this.ZendenixFunctions = new DocInterfaceFunctions.ZendenixSpecialFunctions(this);
		}


		/// <summary>
		/// Stops any background thread still held when the object is collected, so a finalized
		/// control leaves no scan running.
		/// </summary>
		~DocInterfaceControl()
		{
			// event handlers
			InitializeCompleted = null;
			DocResultChanged = null;

			// Dispose all running threads
			DisposeThreads();

			ReaderFunctions = null;
			ZendenixFunctions = null;
		}

		#endregion // Constructor and destructor



		#region Dispose threads

		/// <summary>
		/// Each Start method calls this first, so at most one background operation runs at a time,
		/// and starting a new one cancels the previous one. ZendenixFunctions is checked for null
		/// because the finalizer may run when the constructor did not finish.
		/// </summary>
		internal void DisposeThreads()
		{
			if (this.mIdentifyThread != null)
			{
				this.mIdentifyThread.Dispose();
				this.mIdentifyThread = null;
			}
			if (this.mUhfScanThread != null)
			{
				this.mUhfScanThread.Dispose();
				this.mUhfScanThread = null;
			}
			if (this.mReadBytesThread != null)
			{
				this.mReadBytesThread.Dispose();
				this.mReadBytesThread = null;
			}
			if (this.mWriteBytesThread != null)
			{
				this.mWriteBytesThread.Dispose();
				this.mWriteBytesThread = null;
			}
			if (this.mGetSensorThread != null)
			{
				this.mGetSensorThread.Dispose();
				this.mGetSensorThread = null;
			}
			if (ZendenixFunctions != null)
			{
				ZendenixFunctions.DisposeThreads();
			}
		}


		/// <summary>
		/// Public name for DisposeThreads; the port stays open, unlike with Terminate.
		/// </summary>
		public void StopThreadOperations()
		{
			DisposeThreads();
		}

		#endregion // Dispose threads




		#region Communication initialization

		/// <summary>
		/// Threads are disposed before the port is closed, so no worker uses a closed port.
		/// </summary>
		public bool Terminate()
		{
			DisposeThreads();

			this.CommunicationHandler.ClosePort();
			return true;
		}


		/// <summary>
		/// Blocking counterpart of StartInitialize. A port that opens but has no responding reader
		/// is closed again, so a false result always leaves the port closed.
		/// </summary>
		public bool Initialize()
		{
			CommunicationHandler.OpenPort();

			// if port is not open or reader cannot be found
			if (CommunicationHandler.IsOpen == false || IsCommunicationWorking() == false)
			{
				CommunicationHandler.ClosePort();
				return false;
			}

			// everything looks fine
			return true;
		}


		public async Task<bool> InitializeAsync()
		{
			// Runs the blocking Initialize on a thread-pool thread, so the sleeps and timeouts do
			// not block the caller.
			return await Task.Run(() => Initialize());
		}


		public void StartInitialize()
		{
			CommunicationHandler.OpenPortStart();
		}


		/// <summary>
		/// Returns true as soon as any reader ID answers, even when the hardware details check
		/// below fails both tries; the port is closed by the caller only when this returns false.
		/// </summary>
		private bool IsCommunicationWorking()
		{
			// 1) Find reader
			//		1. check port for up to 1s on port
			//		2. this should happen only for iDR-x-3000 and iDR-x-ZENDENIX
			int readerIdCounter = 5;
			bool readerFound = false;
			while (readerIdCounter > 0)
			{
				// try ReadReaderID multiple times, since it does not have to respond on first try
				if (ReadReaderID(0) != null)
				{
					readerFound = true;

					// do not check the reader identification if using protocol 2 or ZENDENIX reader protocol
					if (ProtocolType == 2 || ProtocolType == SystemFamilyConstants.Protocol_ZENDENIX)
					{
						break;
					}
					else
					{
						// Reader type check - check if we are really talking to the correct reader interface type
						// Open port thread finished when sucessfully initialized and reader is present
						// - read Hardware Info - contains all we need to know
						// - if UHF reader - read also Q and selected antenna INFO which is  not part of the Hardware information and is rarely needed
						// --- NOTE: If errors happen, then ignore any error. 
						// --- If this is HfReader, we should not get any reponse to these commands and it is OK
						// --- if this a UHF reader, we may not get a response, or command might not be available on this firmware, but we can still work with the UHF reader
						// Initialization process is complete, but no TagType detection can be performed since we are not sure about the library version
						int detailsCheckMaxTryCount = 2;
						// At most two tries to get hardware information. A null result or an
						// exception each use one try. Either way, the outer loop ends at the break
						// below with readerFound already true.
						while (detailsCheckMaxTryCount > 0)
						{
							try
							{
								Utils.HardwareInfo hardwareInformation = quaviVan.Functions.SubFunctions.Reader_v4.GetHardwareInformation(this.CommunicationHandler);
							
								// read additional info needed for UHF - it is OK if anything fails now, just ignore it
								if (hardwareInformation != null)
								{
									// The Q and antenna queries run only for UHF readers. Their
									// results are discarded here and their errors are swallowed,
									// so they never affect the outcome.
									if (hardwareInformation.IsUhfReader == true)
									{
										try { quaviVan.Functions.SubFunctions.Reader_v4.GetQ(this.CommunicationHandler); }
										catch { /* ignore any errors */ }

										try { quaviVan.Functions.SubFunctions.Reader_v4.GetSelectedAntennaInfo(this.CommunicationHandler); }
										catch { /* ignore any errors */ }
									}

									// reader was found sucessfully
									break;
								}
								else
								{
									detailsCheckMaxTryCount--;
								}
							}
							catch
							{
								// just try again, it was not reader proble, but something on communication layer
								detailsCheckMaxTryCount--;
							}
						}

						// if we have tried this multiple times, then we should break, since the reader is probably not OK with this firmware
						break;
					}
				}

				readerIdCounter--;
				// The pause also runs after the last failed attempt, so a reader that never
				// answers costs the full five pauses.
				System.Threading.Thread.Sleep(200);
			}

			// If nothing was found, cannot recognize the reader type or it is not the correct reader (UHF reader on HF interface type), then return false
			return readerFound;
		}
		/// <summary>
		/// Runs when the handler's OpenPort thread finishes. The port is closed before
		/// InitializeCompleted is raised, so subscribers never see a half-verified open port.
		/// Exceptions thrown by subscribers are swallowed.
		/// </summary>
		private void CommunicationHandler_OpenPortThreadFinished(object sender, EventArgs e)
		{
			if (CommunicationHandler.IsOpen == true)
			{
				bool reader_OK = IsCommunicationWorking();
				if (reader_OK == false)
				{
					CommunicationHandler.ClosePort();
				}
				try
				{
					if (this.InitializeCompleted != null) this.InitializeCompleted(this, reader_OK);
				}
				catch { /* ignore any error inside */ }
			}
			else
			{
				// failed
				try
				{
					if (this.InitializeCompleted != null) this.InitializeCompleted(this, false);
				}
				catch { /* ignore any error inside */ }
			}
		}




		/// <summary>
		/// Polls without any delay until _maxScanTimeMs has passed since the start, and returns
		/// null on timeout. An unsupported ProtocolType throws inside the try and is swallowed, so
		/// it shows up as a null result after the full scan time, not as an exception.
		/// </summary>
		public ReaderIDInfo ReadReaderID(int _maxScanTimeMs = 1000)
		{
			DateTime startTime = DateTime.Now;

			// Find reader ID
			ReaderIDInfo readerID = null;
			do
			{
				// read ID
				try
				{
					switch (ProtocolType)
					{
						case SystemFamilyConstants.Protocol_3000:
							readerID = quaviVan.Functions.SubFunctions.Reader_3000.ReadReaderID(this.CommunicationHandler);
							break;

						case SystemFamilyConstants.Protocol_v4:
							readerID = quaviVan.Functions.SubFunctions.Reader_v4.GetReaderInformation(this.CommunicationHandler);
							break;

						case SystemFamilyConstants.Protocol_ZENDENIX:
							readerID = quaviVan.Functions.SubFunctions.Reader_ZENDENIX.ReadReaderID(this.CommunicationHandler);
							break;

						default:
							throw new NotImplementedException("ProtocolType is not supported in this function");
					}
				}
				catch { /* Just try again */ }

				// Read hardware info
				if (readerID != null)
				{
					try
					{
						// Hardware details are attached only for Protocol_3000 and Protocol_v4,
						// and both use the v4 call. If that call fails, the ID is still returned,
						// just without the details.
						switch (ProtocolType)
						{
							case SystemFamilyConstants.Protocol_3000:
							case SystemFamilyConstants.Protocol_v4:
								readerID.SetHwDetails(quaviVan.Functions.SubFunctions.Reader_v4.GetHardwareInformation(this.CommunicationHandler));
								break;
						}
					}
					catch { /* Just try again */ }

					return readerID;
				}
			}
			while ((DateTime.Now - startTime).TotalMilliseconds < _maxScanTimeMs);

			// If nothing was found, cannot recognize the reader or it is not the correct reader (UHF reader on HF interface type), then return null
			return null;
		}


		public async Task<ReaderIDInfo> ReadReaderIDAsync(int _maxScanTimeMs = 1000)
		{
			return await Task.Run(() => this.ReadReaderID(_maxScanTimeMs));
		}

		#endregion // Communication initialization




		#region Identify, identify and tag details






		/// <summary>
		/// The return type depends on the protocol, so callers must check it. The multiple-card
		/// counts from the out parameters are discarded.
		/// </summary>
		public object Identify(int _maxScanTimeMs = 1000)
		{
			// call this on OpenPortStart after all checks are complete and initialization complete and on ReadReaderID after it is found that reader is present on this port 
			//  - The reader should be already initialized now, since it was initialized using one of the OpenPortt functions, wich verifies the reader presence 
			//    and all the needed details. Now we know the TagType library
			switch (ProtocolType)
			{
				case SystemFamilyConstants.Protocol_3000:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					// try to detect tag type for HF reader
					return quaviVan.Functions.Scan_3000.Identify_HfScanResultInfo(
											CommunicationHandler,
											SystemMask,
											out int multipleCardsMistakenly,
											_maxScanTimeMs, false);

				case SystemFamilyConstants.Protocol_v4:
					if (InterfaceType != SystemFamilyConstants.Interface_868)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					// try to detect tag type for UHF reader
					return quaviVan.Functions.Scan_v4.Identify_UhfScan(
											CommunicationHandler,
											DocGlobalParameters.UHF_ScanRSSIEnabled,
											_maxScanTimeMs);

				case SystemFamilyConstants.Protocol_ZENDENIX:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					return quaviVan.Functions.Scan_ZENDENIX.Identify_HfScanResultInfo(
											CommunicationHandler,
											SystemMask,
											out int multipleCardsThatShallNotExist,
											_maxScanTimeMs);

				default:
					throw new NotImplementedException("ProtocolType is not supported in this function");
			}
		}


		public async Task<object> IdentifyAsync(int _maxScanTimeMs = 1000)
		{
			return await Task.Run(() => this.Identify(_maxScanTimeMs));
		}


		public HF_TagInfo IdentifyAndTagDetails(int _maxScanTimeMs = 1000)
		{
			switch (ProtocolType)
			{
				case SystemFamilyConstants.Protocol_3000:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					return quaviVan.Functions.Scan_3000.IdentifyAndTagDetails_HF(
											CommunicationHandler,
											SystemMask,
											_maxScanTimeMs);
				
				case SystemFamilyConstants.Protocol_v4:
					// There is no tag-details path for v4; this always throws, whatever the
					// interface type.
					throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");

				case SystemFamilyConstants.Protocol_ZENDENIX:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					return quaviVan.Functions.Scan_ZENDENIX.IdentifyAndTagDetails_HF(
											CommunicationHandler,
											SystemMask,
											_maxScanTimeMs);

				default:
					throw new NotImplementedException("ProtocolType is not supported in this function");
			}
		}

		public async Task<HF_TagInfo> IdentifyAndTagDetailsAsync(int _maxScanTimeMs = 1000)
		{
			return await Task.Run(() => this.IdentifyAndTagDetails(_maxScanTimeMs));
		}

		#endregion // Identify, identify and tag details






		#region Read and Write



		public byte[] ReadBytes(byte[] _tagID, int _page, int _from, int _length, int _maxScanTimeMs = 1000)
		{
			switch (ProtocolType)
			{
				case SystemFamilyConstants.Protocol_3000:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					// Protocol_3000 ignores _page; only v4 and ZENDENIX pass it on.
					return quaviVan.Functions.ReadWrite_3000.ReadBytes_HF(
											CommunicationHandler,
											SystemMask,
											_tagID,
											_from,
											_length,
											_maxScanTimeMs);

				case SystemFamilyConstants.Protocol_v4:
					if (InterfaceType != SystemFamilyConstants.Interface_868)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					return quaviVan.Functions.ReadWrite_v4.ReadBytes_UHF(
											CommunicationHandler,
											_tagID,
											_page,
											_from,
											_length,
											_maxScanTimeMs);

				case SystemFamilyConstants.Protocol_ZENDENIX:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					// The cast keeps only the low 8 bits, so a page of 260 is sent as 4.
					return quaviVan.Functions.ReadWrite_ZENDENIX.ReadBytes_HF(
											CommunicationHandler,
											SystemMask,
											_tagID,
											(byte)_page,
											_from,
											_length,
											_maxScanTimeMs);

				default:
					throw new NotImplementedException("ProtocolType is not supported in this function");
			}
		}


		public byte[] ReadBytes(string _tagIDhex, int _page, int _from, int _length, int _maxScanTimeMs = 1000)
		{
			switch (ProtocolType)
			{
				case SystemFamilyConstants.Protocol_3000:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					return quaviVan.Functions.ReadWrite_3000.ReadBytes_HF(
											CommunicationHandler,
											SystemMask,
											_tagIDhex,
											_from,
											_length,
											_maxScanTimeMs);

				case SystemFamilyConstants.Protocol_v4:
					if (InterfaceType != SystemFamilyConstants.Interface_868)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					return quaviVan.Functions.ReadWrite_v4.ReadBytes_UHF(
											CommunicationHandler,
											_tagIDhex,
											_page,
											_from,
											_length,
											_maxScanTimeMs);

				case SystemFamilyConstants.Protocol_ZENDENIX:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					// The cast keeps only the low 8 bits, so a page of 260 is sent as 4.
					return quaviVan.Functions.ReadWrite_ZENDENIX.ReadBytes_HF(
											CommunicationHandler,
											SystemMask,
											_tagIDhex,
											(byte)_page,
											_from,
											_length,
											_maxScanTimeMs);

				default:
					throw new NotImplementedException("ProtocolType is not supported in this function");
			}
		}


		public async Task<byte[]> ReadBytesAsync(byte[] _tagID, int _page, int _from, int _length, int _maxScanTimeMs = 1000)
		{
			return await Task.Run(() => this.ReadBytes(_tagID, _page, _from, _length, _maxScanTimeMs));
		}

		public async Task<byte[]> ReadBytesAsync(string _tagIDhex, int _page, int _from, int _length, int _maxScanTimeMs = 1000)
		{
			return await Task.Run(() => this.ReadBytes(_tagIDhex, _page, _from, _length, _maxScanTimeMs));
		}




		public bool WriteBytes(byte[] _tagID, int _page, int _from, byte[] _data, bool _lock, int _maxScanTimeMs = 1000)
		{
			switch (ProtocolType)
			{
				case SystemFamilyConstants.Protocol_3000:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					// Protocol_3000 ignores _page; only v4 and ZENDENIX pass it on.
					return quaviVan.Functions.ReadWrite_3000.WriteBytes_HF(
											CommunicationHandler,
											SystemMask,
											_tagID,
											_from,
											_data,
											_lock,
											_maxScanTimeMs);

				case SystemFamilyConstants.Protocol_v4:
					if (InterfaceType != SystemFamilyConstants.Interface_868)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					return quaviVan.Functions.ReadWrite_v4.WriteBytes_UHF(
											CommunicationHandler,
											_tagID,
											_page,
											_from,
											_data,
											_lock,
											_maxScanTimeMs);

				case SystemFamilyConstants.Protocol_ZENDENIX:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					// The cast keeps only the low 8 bits, so a page of 260 is sent as 4.
					return quaviVan.Functions.ReadWrite_ZENDENIX.WriteBytes_HF(
											CommunicationHandler,
											SystemMask,
											_tagID,
											(byte)_page,
											_from,
											_data,
											_lock,
											_maxScanTimeMs);

				default:
					throw new NotImplementedException("ProtocolType is not supported in this function");
			}
		}


		public bool WriteBytes(string _tagIDhex, int _page, int _from, byte[] _data, bool _lock, int _maxScanTimeMs = 1000)
		{
			switch (ProtocolType)
			{
				case SystemFamilyConstants.Protocol_3000:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					return quaviVan.Functions.ReadWrite_3000.WriteBytes_HF(
											CommunicationHandler,
											SystemMask,
											_tagIDhex,
											_from,
											_data,
											_lock,
											_maxScanTimeMs);

				case SystemFamilyConstants.Protocol_v4:
					if (InterfaceType != SystemFamilyConstants.Interface_868)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					return quaviVan.Functions.ReadWrite_v4.WriteBytes_UHF(
											CommunicationHandler,
											_tagIDhex,
											_page,
											_from,
											_data,
											_lock,
											_maxScanTimeMs);

				case SystemFamilyConstants.Protocol_ZENDENIX:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					// The cast keeps only the low 8 bits, so a page of 260 is sent as 4.
					return quaviVan.Functions.ReadWrite_ZENDENIX.WriteBytes_HF(
											CommunicationHandler,
											SystemMask,
											_tagIDhex,
											(byte)_page,
											_from,
											_data,
											_lock,
											_maxScanTimeMs);

				default:
					throw new NotImplementedException("ProtocolType is not supported in this function");
			}
		}



		public async Task<bool> WriteBytesAsync(byte[] _tagID, int _page, int _from, byte[] _data, bool _lock, int _maxScanTimeMs = 1000)
		{
			return await Task.Run(() => this.WriteBytes(_tagID, _page, _from, _data, _lock, _maxScanTimeMs));
		}

		public async Task<bool> WriteBytesAsync(string _tagIDhex, int _page, int _from, byte[] _data, bool _lock, int _maxScanTimeMs = 1000)
		{
			return await Task.Run(() => this.WriteBytes(_tagIDhex, _page, _from, _data, _lock, _maxScanTimeMs));
		}

		#endregion // Read and Write





		#region Get sensor data - TELID and TELID_v4

		public quaviVan.Utils.TELIDSensorResultInfo GetSensorData(int _sensorType, int _maxScanTimeMs = 1000)
		{
			switch (ProtocolType)
			{
				case SystemFamilyConstants.Protocol_3000:
					if (InterfaceType != SystemFamilyConstants.Interface_1356)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					return quaviVan.Functions.ScanTELID_3000.GetSensorData(
											CommunicationHandler,
											_sensorType,
											_maxScanTimeMs);
				case SystemFamilyConstants.Protocol_v4:
					if (InterfaceType != SystemFamilyConstants.Interface_868)
					{
						throw new NotImplementedException("Combination of ProtocolType and InterfaceType is not supported");
					}
					// _sensorType is not passed on for v4. ZENDENIX has no sensor path and falls
					// to the default case.
					return quaviVan.Functions.ScanTELID_v4.GetSensorData(
											CommunicationHandler,
											_maxScanTimeMs);

				default:
					throw new NotImplementedException("ProtocolType is not supported in this function");
			}
		}

		public async Task<quaviVan.Utils.TELIDSensorResultInfo> GetSensorDataAsync(int _sensorType, int _maxScanTimeMs = 1000)
		{
			return await Task.Run(() => this.GetSensorData(_sensorType, _maxScanTimeMs));
		}


		#endregion // Get sensor data - TELID and TELID_v4






		#region Threads


		// Function forwards all messages from Thread to DocInterfaceControl event to the caller application
		internal void DocResultChanged_EventHandler(object sender, DocResultEventArgs _docResult)
		{
			try
			{
				// Re-raised with this control as sender, not the worker thread. Subscriber
				// exceptions are swallowed so that they cannot stop the background loop.
				DocResultChanged?.Invoke(this, _docResult);
			}
			catch
			{
				/* ignore any error inside */
			}
		}





		public void StartIdentify(int _repeatCount, int _delayBetweenSearchMs, bool _notifySucessOnly)
		{
			// Dispose any threads which was running
			DisposeThreads();

			// The running threads are disposed before the switch, so an unknown interface type
			// ends up with nothing running and no result events.
			switch (InterfaceType)
			{
				case SystemFamilyConstants.Interface_1356:
					mIdentifyThread = new ThreadClass_Identify(
											this,
											_repeatCount,
											_delayBetweenSearchMs,
											_notifySucessOnly,
											false);

					mIdentifyThread.IdentifyResultChanged_DocResult += this.DocResultChanged_EventHandler;
					mIdentifyThread.Start();
					break;

				case SystemFamilyConstants.Interface_868:
					mUhfScanThread = new ThreadClass_UhfScan(
											this,
											_repeatCount,
											_delayBetweenSearchMs,
											_notifySucessOnly,
											DocGlobalParameters.UHF_ScanRSSIEnabled);

					mUhfScanThread.UhfScanResultChanged_DocResult += this.DocResultChanged_EventHandler;
					mUhfScanThread.Start();
					break;
			}
		}


		public void StartIdentifyAndTagDetails(int _repeatCount, int _delayBetweenSearchMs, bool _notifySucessOnly)
		{
			// Dispose any threads which was running
			DisposeThreads();

			// Always uses the identify thread in details mode, whatever the interface type.
			mIdentifyThread = new ThreadClass_Identify(this, _repeatCount, _delayBetweenSearchMs, _notifySucessOnly, true);
			mIdentifyThread.IdentifyResultChanged_DocResult += this.DocResultChanged_EventHandler;
			mIdentifyThread.Start();
		}





		public void StartReadBytes(byte[] _tagID, int _page, int _from, int _length, int _maxTryCount = 5)
		{
			// dispose any threads which was running
			DisposeThreads();

			mReadBytesThread = new ThreadClass_ReadBytes(this, _tagID, _page, _from, _length, _maxTryCount);

			mReadBytesThread.ReadBytesCompleted_DocResult += this.DocResultChanged_EventHandler;
			mReadBytesThread.Start();
		}

		public void StartReadBytes(string _tagIDhex, int _page, int _from, int _length, int _maxTryCount = 5)
		{
			// The hex string is converted once here, and the byte[] overload does the rest,
			// including disposing running threads.
			StartReadBytes(Utils.HelperFunctions.HexConverter.ToByteArray(_tagIDhex), _page, _from, _length, _maxTryCount);
		}




		public void StartWriteBytes(byte[] _tagID, int _page, int _from, byte[] _data, int _maxTryCount = 5)
		{
			// Dispose any threads which was running
			DisposeThreads();

			mWriteBytesThread = new ThreadClass_WriteBytes(this, _tagID, _page, _from, _data, _maxTryCount);

			mWriteBytesThread.WriteBytesCompleted_DocResult += this.DocResultChanged_EventHandler;
			mWriteBytesThread.Start();
		}


		public void StartWriteBytes(string _tagIDhex, int _page, int _from, byte[] _data, int _maxTryCount = 5)
		{
			// The hex string is converted once here, and the byte[] overload does the rest,
			// including disposing running threads.
			StartWriteBytes(Utils.HelperFunctions.HexConverter.ToByteArray(_tagIDhex), _page, _from, _data, _maxTryCount);
		}



		public void StartGetSensorData(int _sensorType, int _repeatCount, int _delayBetweenSearchMs, bool _notifySucessOnly)
		{
			// Dispose any threads which was running
			DisposeThreads();

			mGetSensorThread = new ThreadClass_GetSensor(
									this,
									_sensorType,
									_repeatCount,
									_delayBetweenSearchMs,
									_notifySucessOnly);

			mGetSensorThread.GetSensorResultChanged_DocResult += this.DocResultChanged_EventHandler;
			mGetSensorThread.Start();
		}

		#endregion // Threads



		#region Other special functions


		public ReaderFunctions ReaderFunctions { get; private set; }

		public ZendenixSpecialFunctions ZendenixFunctions { get; private set; }

		#endregion // Other special functions
	}
}
