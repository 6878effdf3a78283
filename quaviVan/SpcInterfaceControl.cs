/*
 * Wraps a communication handler to talk to an SPC reader: requests go out through SendSpcRequest,
 * either as raw bytes led by 0x7E or through Reader_v4 when the protocol check is on. Once the
 * port is open, a background receive thread polls the handler about every 100 ms. The port is
 * opened by Initialize, by InitializeAsync, or by StartInitialize followed by the
 * OpenPortThreadFinished callback. The thread cuts incoming text into messages by DataPrefix and
 * DataSuffix and separates heartbeats from data. The latest heartbeat and data are held on the
 * thread object for polling through Heartbeat, DataReceived and the async getters, and are also
 * pushed through the ReaderHeartbeatReceived and RawDataReceived events. Dispose stops the thread
 * and closes the port.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using quaviVan.Functions;
using quaviVan.Functions.SubFunctions;
using quaviVan.Interfaces;
using quaviVan.Utils;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan
{
    public class SpcInterfaceControl
    {
        /// <summary>
        /// Null until the port first opens, replaced by StartReceiveThread and cleared by Dispose;
        /// Heartbeat and DataReceived read through it, so both yield null while it is null.
        /// </summary>
        private ThreadClass_Receive mReceiveThread;

        #region Library-Version and Event Handler definitions

        public static string LibraryVersion
        {
            get
            {
                System.Version libVersion = typeof(SpcInterfaceControl).Assembly.GetName().Version;
                string version = libVersion.ToString();
                version = version.Substring(0, version.LastIndexOf("."));
                return version + " (quaviVan: " + Version.LibraryVersion + ")";
            }
        }

        public delegate void InitializeCompletedEventHandler(object _sender, bool _portOpen);

        /// <summary>
        /// Raised from the OpenPortThreadFinished handler with the current open state, before the
        /// receive thread is started there.
        /// </summary>
        public event InitializeCompletedEventHandler InitializeCompleted;

        public delegate void ReaderHeartbeatEventHandler(object _sender, ReaderHeartbeat _heartbeat);

        /// <summary>
        /// Raised on the background receive thread, so subscribers run on that thread; exceptions
        /// they throw are swallowed.
        /// </summary>
        public event ReaderHeartbeatEventHandler ReaderHeartbeatReceived;

        public delegate void RawDataReceivedEventHandler(object _sender, RawDataReceived _rawData);

        /// <summary>
        /// Raised on the receive thread for each non-heartbeat message, and only after a first
        /// heartbeat has been parsed.
        /// </summary>
        public event RawDataReceivedEventHandler RawDataReceived;

        #endregion //Library-Version and Event Handler definitions

        /// <summary>
        /// Created once from the settings in the constructor; every open, send, receive and close
        /// goes through it.
        /// </summary>
        public ICommunicationHandler CommunicationHandler { get; private set; }

        /// <summary>
        /// Read on every decode by the receive thread, so a change takes effect with the next
        /// received chunk.
        /// </summary>
        public string DataPrefix { get; set; }

        /// <summary>
        /// When the prefix is empty and the protocol check is off, an empty suffix means no message
        /// is ever completed.
        /// </summary>
        public string DataSuffix { get; set; }


        public bool IsInitialized
        {
            get { return CommunicationHandler.IsOpen; }
        }

        public bool IsInitializing
        {
            get { return CommunicationHandler.IsOpening; }
        }


        /// <summary>
        /// The constructor does not open the port; call Initialize, InitializeAsync or
        /// StartInitialize afterwards.
        /// </summary>
        public SpcInterfaceControl(InterfaceCommunicationSettings _commSettings, string _dataPrefix, string _dataSuffix, bool _useProtocol = false)
        {
            DataPrefix = _dataPrefix;
            DataSuffix = _dataSuffix;

            CommunicationHandler = _commSettings.InitCommHandler();
            // Without _useProtocol, sending uses raw 0x7E-led bytes and receiving uses stream
            // reassembly by prefix and suffix instead of Protocol_v4 answers.
            CommunicationHandler.ProtocolCheckDisable = !_useProtocol;

            // Lets a background open started by StartInitialize start the receive thread once it
            // finishes.
            CommunicationHandler.OpenPortThreadFinished += CommunicationHandler_OpenPortThreadFinished;
        }

        /// <summary>
        /// Uses ":" as prefix and "@" as suffix.
        /// </summary>
        public SpcInterfaceControl(InterfaceCommunicationSettings _commSettings, bool _useProtocol = false)
            : this(_commSettings, ":", "@", _useProtocol)
        {
            //no code required here
            //call of the other constructor thats part of the constructor definition above...
        }

        ~SpcInterfaceControl()
        {
            try
            {
                // Any exception is swallowed so none escapes on the finalizer thread.
                Dispose();
            }
            catch
            {
                //do nothing...
            }
        }

        /// <summary>
        /// Stops the receive thread first, then closes the port; a repeat call only closes the port
        /// again, with its errors swallowed.
        /// </summary>
        public void Dispose()
        {
            if (mReceiveThread != null)
            {
                // Only sets the stop flag; this call does not wait, and the thread exits after
                // finishing its current cycle.
                mReceiveThread.Dispose();
                mReceiveThread = null;
            }

            Terminate();
        }

        private void CommunicationHandler_OpenPortThreadFinished(object sender, EventArgs e)
        {
            try
            {
                // Subscriber exceptions are swallowed so the receive thread is still started
                // below.
                InitializeCompleted?.Invoke(this, IsInitialized);
            }
            catch
            {
                //do nothing...
            }

            if (IsInitialized)
            {
                StartReceiveThread();
            }
        }

        /// <summary>
        /// Returns true whether or not closing succeeded; the receive thread is not stopped here
        /// but ends once the handler no longer reports the port open.
        /// </summary>
        public bool Terminate()
        {
            if (CommunicationHandler != null)
            {
                try
                {
                    CommunicationHandler.ClosePort();
                }
                catch
                {
                    //do nothing...
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the port on the calling thread and, on success, starts or restarts the receive
        /// thread; the result is the open state afterwards.
        /// </summary>
        public bool Initialize()
        {
            CommunicationHandler.OpenPort();

            if (IsInitialized)
            {
                StartReceiveThread();
            }

            return IsInitialized;
        }

        public async Task<bool> InitializeAsync()
        {
            await CommunicationHandler.OpenPortAsync();

            if (IsInitialized)
            {
                StartReceiveThread();
            }

            return IsInitialized;
        }

        /// <summary>
        /// Only starts opening; the result arrives through InitializeCompleted, and the receive
        /// thread is started from the OpenPortThreadFinished handler.
        /// </summary>
        public void StartInitialize()
        {
            CommunicationHandler.OpenPortStart();
        }

        /// <summary>
        /// Null or empty text is ignored silently; text that AsciiConverter turns into null bytes
        /// throws ArgumentException.
        /// </summary>
        public void SendSpcRequest(string _spcRequest)
        {
            if (_spcRequest == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(_spcRequest))
            {
                return;
            }

            byte[] requestBytes = AsciiConverter.ToByteArray(_spcRequest);
            if (requestBytes != null)
            {
                SendSpcRequest(requestBytes);
            }
            else
            {
                throw new ArgumentException("There was a problem with provided SPC-Request");
            }
        }

        public void SendSpcRequest(byte[] _spcRequestBytes)
        {
            if (_spcRequestBytes == null)
            {
                return;
            }

            // With the protocol check off, the bytes go out raw but led by exactly one 0x7E, e.g.
            // 41 42 is sent as 7E 41 42 and 7E 41 42 unchanged; an empty array throws
            // IndexOutOfRangeException at the first-byte test.
            if (CommunicationHandler.ProtocolCheckDisable)
            {
                if (_spcRequestBytes[0] == 0x7E)
                {
                    //request was given with control header
                    CommunicationHandler.SendOnly(_spcRequestBytes);
                }
                else
                {
                    //add control header to request
                    byte[] trigger = new byte[_spcRequestBytes.Length + 1];
                    trigger[0] = 0x7E;
                    Array.Copy(_spcRequestBytes, 0, trigger, 1, _spcRequestBytes.Length);
                    CommunicationHandler.SendOnly(trigger);
                }
            }
            else
            {
                // With the protocol check on, framing is left to Reader_v4.SendSpcTrigger.
                Reader_v4.SendSpcTrigger(CommunicationHandler, _spcRequestBytes);
            }
        }


        #region Read-out of received Heartbeats and Answers

        /// <summary>
        /// Null before the thread exists, before any heartbeat, and once the last one is older than
        /// 5000 ms; reading does not clear it.
        /// </summary>
        public ReaderHeartbeat Heartbeat
        {
            get { return mReceiveThread?.LastHeartbeat; }
        }

        public RawDataReceived DataReceived
        {
            get
            {
                // Reading clears the stored data, so each message reaches pollers at most once;
                // the RawDataReceived event fires regardless of polling.
                RawDataReceived returnValue = mReceiveThread?.LastDataReceived;
                mReceiveThread?.LastDataReceived = null;
                return returnValue;
            }
        }

        public async Task<ReaderHeartbeat> GetHeartbeatAsync()
        {
            return await GetHeartbeatAsync(CancellationToken.None);
        }

        /// <summary>
        /// Polls Heartbeat on a thread pool thread without delay until a value appears; if the
        /// token is cancelled first it returns null instead of throwing.
        /// </summary>
        public async Task<ReaderHeartbeat> GetHeartbeatAsync(CancellationToken _cancelToken)
        {
            ReaderHeartbeat heartbeat = null;
            await Task.Run(() =>
            {
                while (heartbeat == null)
                {
                    heartbeat = Heartbeat;
                    //check if the connection should be discarded
                    if (_cancelToken.IsCancellationRequested)
                    {
                        break;
                    }
                }
                return;
            });

            return heartbeat;
        }

        public async Task<RawDataReceived> GetDataReceivedAsync()
        {
            return await GetDataReceivedAsync(CancellationToken.None);
        }

        /// <summary>
        /// Polls like GetHeartbeatAsync but through DataReceived, so the returned data is consumed
        /// and a later call waits for a new message.
        /// </summary>
        public async Task<RawDataReceived> GetDataReceivedAsync(CancellationToken _cancelToken)
        {
            RawDataReceived dataReceived = null;
            await Task.Run(() =>
            {
                while (dataReceived == null)
                {
                    dataReceived = DataReceived;
                    //check if the connection should be discarded
                    if (_cancelToken.IsCancellationRequested)
                    {
                        break;
                    }
                }
                return;
            });

            return dataReceived;
        }

        #endregion //Read-out of received Heartbeats and Answers

        #region RECEIVE-Thread

        /// <summary>
        /// The old thread is only told to stop; the new one starts polling in its constructor, and
        /// then its events are forwarded to this control's events.
        /// </summary>
        internal void StartReceiveThread()
        {
            //if a receive thread is already running - stop it
            if (mReceiveThread != null)
            {
                mReceiveThread.Dispose();
            }
            //start a new receive thread
            mReceiveThread = new ThreadClass_Receive(this);

            mReceiveThread.ThreadReaderHeartbeatReceived += ReceiveThread_ThreadReaderHeartbeatReceived;
            mReceiveThread.ThreadRawDataReceived += ReceiveThread_ThreadRawDataReceived;
        }

        private void ReceiveThread_ThreadRawDataReceived(object _sender, RawDataReceived _rawData)
        {
            try
            {
                // Exceptions from subscribers are swallowed so they do not end the receive cycle.
                RawDataReceived?.Invoke(this, _rawData);
            }
            catch
            {
                //do nothing...
            }
        }

        private void ReceiveThread_ThreadReaderHeartbeatReceived(object _sender, ReaderHeartbeat _heartbeat)
        {
            try
            {
                ReaderHeartbeatReceived?.Invoke(this, _heartbeat);
            }
            catch
            {
                //do nothing...
            }
        }

        /// <summary>
        /// Owns one background thread that polls the parent's handler, reassembles messages and
        /// holds the latest heartbeat and data. Callers also read the stop flag and the two Last
        /// properties, and clear LastDataReceived.
        /// </summary>
        private class ThreadClass_Receive
        {
            #region Event definition

            //defining the delegate for invoke call
            public delegate void ReaderHeartbeatEventHandler(object _sender, ReaderHeartbeat _heartbeat);

            //event to be called when complete answer received...
            public event ReaderHeartbeatEventHandler ThreadReaderHeartbeatReceived;


            //defining the delegate for invoke call
            public delegate void RawDataReceivedEventHandler(object _sender, RawDataReceived _rawData);

            public event RawDataReceivedEventHandler ThreadRawDataReceived;

            #endregion //receive event definition

            #region Member variables

            /// <summary>
            /// Volatile because Dispose sets it from other threads and the loop must see the
            /// change.
            /// </summary>
            private volatile bool mR_Dispose;
            private readonly SpcInterfaceControl mR_Parent;

            //threading
            private readonly Thread mR_ThreadObject;

            //receive data storage
            private bool mHeartbeatReceived;

            /// <summary>
            /// Age limits after which the loop clears LastHeartbeat and LastDataReceived; they are
            /// checked once per cycle, so clearing can lag by up to one cycle.
            /// </summary>
            private const int HeartbeatTimeoutMs = 5000;
            private const int DataTimeoutMs = 1000;
            private DateTime mLastHeartbeatTimestamp;
            private DateTime mLastDataReceivedTimestamp;

            public ReaderHeartbeat LastHeartbeat { get; set; }

            public RawDataReceived LastDataReceived { get; set; }

            /// <summary>
            /// Set from each parsed heartbeat and stamped on every RawDataReceived; data is
            /// reported only after a heartbeat, so -1 never reaches one.
            /// </summary>
            private int mReaderID = -1;

            //script name retrival...
            private string mScriptName = "";
            /// <summary>
            /// Used only with the protocol check off; holds text received across chunks that is not
            /// yet cut into complete messages.
            /// </summary>
            private string mReceivedData = "";

            #endregion

            public ThreadClass_Receive(SpcInterfaceControl _parentInstance)
            {
                mR_Dispose = false;
                mR_Parent = _parentInstance;

                mLastHeartbeatTimestamp = DateTime.Now - TimeSpan.FromHours(-1);

                // A background thread does not keep the process alive; it starts right away in the
                // constructor.
                mR_ThreadObject = new Thread(() =>
                {
                    ThreadFunction_Receive();
                })
                { Priority = ThreadPriority.Normal, Name = "Receive Thread", IsBackground = true };
                mR_ThreadObject.Start();
            }

            public void Dispose()
            {
                mR_Dispose = true;
            }

            /// <summary>
            /// Each cycle waits while opening, stops if the handler is missing or closed, tries to
            /// learn the script name, reads and decodes one chunk, ages out stale values and sleeps
            /// 100 ms.
            /// </summary>
            private void ThreadFunction_Receive()
            {
                // Each null reply or exception from the script query uses one try, and after 10
                // the name stays empty. A non-null reply in a mode other than SPC uses none, so
                // the query repeats every cycle.
                int scriptNameTriesLeft = 10;
                while (!mR_Dispose)
                {
                    //(better) continue with next thread cycle
                    if (mR_Parent.CommunicationHandler == null)
                    {
                        // Setting the flag and continuing lets the while condition end the loop.
                        Dispose();
                        continue;
                    }
                    //wait while port is being opened
                    if (mR_Parent.CommunicationHandler.IsOpening)
                    {
                        // Checks the opening state again every 200 ms without reading.
                        Thread.Sleep(200);
                        continue;
                    }
                    //exit thread if port was closed
                    if (!mR_Parent.CommunicationHandler.IsOpen)
                    {
                        Dispose();
                        continue;
                    }
                    //retrieve script name if not already done
                    if (string.IsNullOrEmpty(mScriptName) && scriptNameTriesLeft > 0)
                    {
                        try
                        {
                            // The name is passed into every later ReaderHeartbeat, so heartbeats
                            // parsed before it is known carry an empty name.
                            ScriptModeInfo scriptInfo = ReaderScriptConfiguration.GetScriptModeInfo(mR_Parent.CommunicationHandler);
                            if (scriptInfo != null)
                            {
                                if (scriptInfo.ReaderMode == Utils.Definitions.ReaderModesEnum.SPC)
                                {
                                    mScriptName = scriptInfo.ScriptName;
                                }
                            }
                            else
                            {
                                scriptNameTriesLeft--;
                            }
                        }
                        catch
                        {
                            scriptNameTriesLeft--;
                        }
                    }
                    //receive new radio packets
                    try
                    {
                        byte[] receivedData = mR_Parent.CommunicationHandler.ReceiveOnly(false);
                        if (receivedData != null)
                        {
                            if (mR_Parent.CommunicationHandler.ProtocolCheckDisable)
                            {
                                DecodeReceivedBytes(receivedData);
                            }
                            else
                            {
                                // Only answers whose result byte is 0 are decoded, each as one
                                // whole message; others are dropped silently.
                                int resultOfAnswer = Protocols.Protocol_v4.GetResultByte(receivedData);
                                if (resultOfAnswer == 0)
                                {
                                    DecodeReceivedBytes(Protocols.Protocol_v4.GetDataBytes(receivedData));
                                }
                            }
                        }
                    }
                    catch
                    {
                        //do nothing...
                    }

                    //remove last heartbeat if it is too old
                    if (LastHeartbeat != null)
                    {
                        if ((DateTime.Now - mLastHeartbeatTimestamp).TotalMilliseconds > HeartbeatTimeoutMs)
                        {
                            LastHeartbeat = null;
                        }
                    }

                    //remove last received data if it is too old
                    if (LastDataReceived != null)
                    {
                        if ((DateTime.Now - mLastDataReceivedTimestamp).TotalMilliseconds > DataTimeoutMs)
                        {
                            LastDataReceived = null;
                        }
                    }

                    Thread.Sleep(100);
                }
            }

            /// <summary>
            /// With the protocol check off, bytes are appended to the buffer and complete messages
            /// are cut out by prefix and suffix, keeping an incomplete tail for the next call. With
            /// it on, each chunk is one message with its framing stripped. Every message is first
            /// offered to IsHeartbeatData.
            /// </summary>
            private void DecodeReceivedBytes(byte[] _receivedBytes)
            {
                if (mR_Parent.CommunicationHandler.ProtocolCheckDisable)
                {
                    if (mReceivedData.Length > 1.9327352823E+09)
                    {
                        mReceivedData = mReceivedData.Substring(1932735281);
                    }

                    mReceivedData += AsciiConverter.FromByteArray(_receivedBytes);
                    // With a prefix set, text containing no prefix anywhere is discarded rather
                    // than kept.
                    if (mR_Parent.DataPrefix.Length > 0)
                    {
                        if (mReceivedData.IndexOf(mR_Parent.DataPrefix) >= 0)
                        {
                            // Empty pieces are kept so that piece lengths line up with buffer
                            // offsets, which the removal arithmetic below relies on.
                            string[] messages = mReceivedData.Split(new[] { mR_Parent.DataPrefix }, StringSplitOptions.None);

                            if (messages.Length == 1)
                            {
                                int index = messages[0].IndexOf(mR_Parent.DataSuffix);
                                if (index > 0)
                                {
                                    //check if result and whether or not heartbeat was received
                                    if (!IsHeartbeatData(messages[0].Substring(0, index)) && mHeartbeatReceived)
                                    {
                                        LastDataReceived = new RawDataReceived(mReaderID, mReceivedData.Substring(0, index));
                                        mLastDataReceivedTimestamp = DateTime.Now;
                                        ThreadRawDataReceived?.Invoke(this, LastDataReceived);
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // Example with ":" and "@": buffer ":A@:BC@:D" splits into "",
                                // "A@", "BC@", "D"; the empty first piece is skipped, ":A@" and
                                // ":BC@" are removed and "A" and "BC" are reported, and ":D" stays
                                // buffered.
                                for (int i = 0; i < messages.Length; i++)
                                {
                                    if (i == 0 && mReceivedData.StartsWith(mR_Parent.DataPrefix) && messages[i].Length == 0)
                                    {
                                        continue;
                                    }
                                    int index = messages[i].IndexOf(mR_Parent.DataSuffix);
                                    //drop each message up to the prefix of the next one; a message without suffix only if another one follows
                                    if (index >= 0 || i < messages.Length - 1)
                                    {
                                        //the buffer starts with this message (text before the first prefix) or with the prefix before it
                                        int length = messages[i].Length + (i > 0 ? mR_Parent.DataPrefix.Length : 0);
                                        // Text after the suffix within the same piece is removed
                                        // with it, e.g. "A@x" yields only "A".
                                        if (length < mReceivedData.Length)
                                        {
                                            mReceivedData = mReceivedData.Substring(length);
                                        }
                                        else
                                        {
                                            mReceivedData = "";
                                        }

                                        //check if result and whether or not heartbeat was received
                                        if (index > 0 && !IsHeartbeatData(messages[i].Substring(0, index)) && mHeartbeatReceived)
                                        {
                                            LastDataReceived = new RawDataReceived(mReaderID, messages[i].Substring(0, index));
                                            mLastDataReceivedTimestamp = DateTime.Now;
                                            ThreadRawDataReceived?.Invoke(this, LastDataReceived);
                                        }
                                    }
                                }
                                return;
                            }
                        }
                        else
                        {
                            // A buffer without any prefix holds no message start, so it is
                            // dropped.
                            mReceivedData = "";
                            return;
                        }
                    }
                    else
                    {
                        // Without a prefix the suffix alone ends each message, e.g. buffer
                        // "AB@C@D" with suffix "@" reports "AB" and "C" and keeps "D".
                        int index = mReceivedData.IndexOf(mR_Parent.DataSuffix);
                        while (index >= 0 && mR_Parent.DataSuffix.Length > 0)
                        {
                            //check if result and whether or not heartbeat was received (an empty message is dropped)
                            if (index > 0 && !IsHeartbeatData(mReceivedData.Substring(0, index)) && mHeartbeatReceived)
                            {
                                LastDataReceived = new RawDataReceived(mReaderID, mReceivedData.Substring(0, index));
                                mLastDataReceivedTimestamp = DateTime.Now;
                                ThreadRawDataReceived?.Invoke(this, LastDataReceived);
                            }
                            if (index + mR_Parent.DataSuffix.Length < mReceivedData.Length)
                            {
                                mReceivedData = mReceivedData.Substring(index + mR_Parent.DataSuffix.Length);
                            }
                            else
                            {
                                mReceivedData = "";
                            }
                            index = mReceivedData.IndexOf(mR_Parent.DataSuffix);
                        }
                        return;
                    }
                }
                else
                {
                    // Only a prefix at the very start and a suffix at the very end are removed,
                    // e.g. ":abc@" becomes "abc"; an empty result can still be reported as empty
                    // data.
                    string data = AsciiConverter.FromByteArray(_receivedBytes);
                    if (mR_Parent.DataPrefix.Length > 0)
                    {
                        if (data.StartsWith(mR_Parent.DataPrefix))
                        {
                            data = data.Substring(mR_Parent.DataPrefix.Length);
                        }
                    }
                    if (mR_Parent.DataSuffix.Length > 0)
                    {
                        if (data.EndsWith(mR_Parent.DataSuffix))
                        {
                            data = data.Substring(0, data.Length - mR_Parent.DataSuffix.Length);
                        }
                    }
                    if (!IsHeartbeatData(data) && mHeartbeatReceived)
                    {
                        LastDataReceived = new RawDataReceived(mReaderID, data);
                        mLastDataReceivedTimestamp = DateTime.Now;
                        ThreadRawDataReceived?.Invoke(this, LastDataReceived);
                    }
                }
            }

            /// <summary>
            /// Returns true only if the text parses as a heartbeat in the "H" or "26S" form
            /// followed by hex. On success it stores the heartbeat, updates the reader ID and
            /// timestamp, raises the heartbeat event and sets mHeartbeatReceived. Text that fails
            /// to convert or yields fewer than 3 bytes returns false, so callers treat it as data.
            /// </summary>
            private bool IsHeartbeatData(string _candidate)
            {
                if (_candidate.StartsWith("H"))
                {
                    try
                    {
                        var readerHBAscii = _candidate.Substring(1);
                        var readerHBData = HexConverter.ToByteArray(readerHBAscii);
                        try
                        {
                            LastHeartbeat = new ReaderHeartbeat(readerHBData, mScriptName);
                            mReaderID = LastHeartbeat.ReaderID;
                            mLastHeartbeatTimestamp = DateTime.Now;
                            ThreadReaderHeartbeatReceived?.Invoke(this, LastHeartbeat);
                            mHeartbeatReceived = true;
                            return true;
                        }
                        catch
                        {
                            //do nothing...
                        }
                    }
                    catch
                    {
                        //do nothing...
                    }
                }
                // Text starting with "26S" cannot start with "H", so at most one branch parses a
                // heartbeat.
                if (_candidate.StartsWith("26S"))
                {
                    try
                    {
                        var readerHBAscii = _candidate.Substring(3);
                        var readerHBData = HexConverter.ToByteArray(readerHBAscii);
                        try
                        {
                            LastHeartbeat = new ReaderHeartbeat(readerHBData, mScriptName);
                            mReaderID = LastHeartbeat.ReaderID;
                            ThreadReaderHeartbeatReceived?.Invoke(this, LastHeartbeat);
                            mLastHeartbeatTimestamp = DateTime.Now;
                            mHeartbeatReceived = true;
                            return true;
                        }
                        catch
                        {
                            //do nothing...
                        }
                    }
                    catch
                    {
                        //do nothing...
                    }
                }
                return false;
            }
        }

        #endregion //RECEIVE-Thread
    }
}
