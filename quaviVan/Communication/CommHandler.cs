/*
 * Wraps a serial, Bluetooth-serial or USB port behind one background communication thread that
 * does every write and read on the port. Public calls fill shared request fields on the nested
 * thread object while holding one lock, release a semaphore to wake the thread, then block on a
 * per-request semaphore until the thread stores an answer or the wait time runs out. A port can be
 * opened three ways: blocking, awaited, or started with completion reported through an event. Each
 * way first creates a fresh thread, which waits on an opening semaphore and then sets the running
 * flag that IsOpen depends on. When the thread's loop ends it closes the port and clears that
 * flag, but only if no newer thread has replaced it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using quaviVan.Interfaces;
using quaviVan.Protocols;
using quaviVan.Utils;

namespace quaviVan.Communication
{
    internal class CommHandler : ICommunicationHandler
    {
        #region Public Variables

        public Utils.ReaderParameters InternalReaderParams { get; set; } = new ReaderParameters();
        /// <summary>
        /// IsOpen needs the communication thread to have entered its loop, not just an open port,
        /// so it stays false after the port opens until the thread sets mCommThreadRunning.
        /// </summary>
        public bool IsOpen => mComPort != null && mComPort.IsOpen && mCommThreadRunning;
        public bool IsOpening => mComPort != null && mComPort.IsOpening;
        public int Timeout { get; set; }

        public bool DtrEnable
        {
            // Reads false rather than throwing when no port object exists, while the setter below
            // throws in that case.
            get => mComPort != null && mComPort.DtrEnable;
            set
            {
                if (mComPort != null)
                    mComPort.DtrEnable = value;
                else
                    throw new InvalidOperationException("Serial Port not initialized!");
            }
        }

        public bool RtsEnable
        {
            get => mComPort != null && mComPort.RtsEnable;
            set
            {
                if (mComPort != null)
                    mComPort.RtsEnable = value;
                else
                    throw new InvalidOperationException("Serial Port not initialized!");
            }
        }

        /// <summary>
        /// Write-only property; when no port exists nothing happens, and any exception the port
        /// throws while taking the rate is caught and dropped.
        /// </summary>
        public int Baudrate
        {
            set
            {
                try
                {
                    if (mComPort != null)
                        mComPort.BaudRate = value;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// When true, the thread returns the first non-empty batch of bytes that arrives instead of
        /// assembling a protocol-checked answer of the expected length.
        /// </summary>
        public bool ProtocolCheckDisable
        {
            get => mProtocolCheckDisable;
            set => mProtocolCheckDisable = value;
        }

        public event EventHandler OpenPortThreadFinished;
        #endregion

        #region Private Variables

        private IComPort mComPort;
        private ThreadClass_Communication mCommThread;
        /// <summary>
        /// Set only by the communication thread once the port is open and its loop is about to
        /// start; cleared when the loop of the current thread ends.
        /// </summary>
        private bool mCommThreadRunning;
        /// <summary>
        /// True only for Bluetooth; such ports get a sequence number added to Protocol_3000
        /// STX-framed commands before sending.
        /// </summary>
        private readonly bool mIsBtDevice;
        private bool mProtocolCheckDisable;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_portType">Type of port like bluetooth, usb or serial</param>
        /// <param name="_portName">Port name like COM3</param>
        public CommHandler(int _portType, string _portName)
        {
            Timeout = 1000;
            // Timeout of 1000 ms is the default wait for answers, sends and thread start-up unless
            // a caller passes its own wait time.
            mIsBtDevice = _portType == (int) quaviVan.ReaderV5.PortType.Bluetooth;

            switch (_portType)
            {
                case (int) quaviVan.ReaderV5.PortType.SerialPort:
                // Serial and Bluetooth both use the named serial port; USB ignores the port name.
                // Any other value leaves mComPort null and the constructor throws below.
                case (int) quaviVan.ReaderV5.PortType.Bluetooth:
                    mComPort = new SerialComPort(_portName);
                    break;
                case (int) quaviVan.ReaderV5.PortType.USB:
                    mComPort = new UsbComPort();
                    break;
            }

            // Port type not supported?
            if (mComPort == null)
            {
                throw new InvalidOperationException("Port type not supported");
            }

            // Needed for OpenPortStart: the port raises this event when its background open ends,
            // and the handler releases the waiting communication thread.
            mComPort.OpenPortThreadFinished += ComPort_OpenPortThreadFinished;
        }
        
        /// <summary>
        /// Destructor closes Port and frees resources.
        /// </summary>
        ~CommHandler()
        {
            // Disposing the thread object releases its semaphores so a still-blocked thread can
            // exit; all exceptions are caught because a finalizer must not throw.
            try
            {
                if (mCommThread != null)
                    mCommThread.Dispose();

                if (mComPort != null)
                {
                    mComPort.ClosePort();
                    mComPort.OpenPortThreadFinished -= ComPort_OpenPortThreadFinished;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the port
        /// </summary>
        public void OpenPort()
        {
            // A call while an opening is already in progress returns quietly instead of throwing,
            // so the earlier opening carries on.
            if (IsOpening)
                return;
            if (IsOpen)
                throw new InvalidOperationException("Port is already open");

            // Destroy old object
            if (mCommThread != null)
                mCommThread.Dispose();

            // Create new Thread and open port
            mCommThread = new ThreadClass_Communication(this);
            // Blocking open; OpenCompleted is called even if the open failed, because the thread
            // checks IsOpen itself and simply exits when the port is not open.
            mComPort.OpenPort();
            mCommThread.OpenCompleted();
            // Returns when the thread has set the running flag, when the port is not open, or
            // after Timeout ms; it raises no error, so callers must check IsOpen afterwards.
            WaitUntilCommThreadRuns();
        }

        /// <summary>
        /// Opens the port asynchronously.
        /// </summary>
        public async Task OpenPortAsync()
        {
            if (IsOpening)
                return;
            if (IsOpen)
                throw new InvalidOperationException("Port is already open");

            // Destroy old object
            if (mCommThread != null)
                mCommThread.Dispose();

            // Create new Thread and open port
            mCommThread = new ThreadClass_Communication(this);

            // Same order as OpenPort, but the open is awaited and the spin-wait runs on the thread
            // pool so the calling thread is not blocked.
            await mComPort.OpenPortAsync();
            mCommThread.OpenCompleted();
            await Task.Run(WaitUntilCommThreadRuns);
        }

        /// <summary>
        /// Start Open port. Event OpenPortThreadFinished will be invoked when opening finished
        /// </summary>
        public void OpenPortStart()
        {
            if (IsOpening)
                return;
            if (IsOpen)
                throw new InvalidOperationException("Port is already open");

            // Destroy old object
            if (mCommThread != null)
                mCommThread.Dispose();

            // Create new Thread and start opening port
            mCommThread = new ThreadClass_Communication(this);
            // Only starts the opening; the thread stays blocked until
            // ComPort_OpenPortThreadFinished calls OpenCompleted when the port reports it is done.
            mComPort.OpenPortStart();
        }

        /// <summary>
        /// Waits until the communication thread runs (IsOpen), or has ended on a port that did not open
        /// </summary>
        private void WaitUntilCommThreadRuns()
        {
            // Both conditions are polled: a failed open ends the wait at once because the port is
            // not open, instead of waiting the full Timeout.
            SpinWait.SpinUntil(() => mCommThreadRunning || !mComPort.IsOpen, Timeout);
        }

        /// <summary>
        /// Handles the Open Port complete event
        /// </summary>
        private void ComPort_OpenPortThreadFinished(object sender, EventArgs e)
        {
            if (sender is IComPort)
            {
                // Events from a port object other than the current one are ignored.
                if ((sender as IComPort) != mComPort)
                    return;

                // Releases the waiting thread and waits for it to start before forwarding the
                // event, so subscribers see IsOpen already true when the open succeeded.
                if (mCommThread != null)
                    mCommThread.OpenCompleted();
                WaitUntilCommThreadRuns();

                OpenPortThreadFinished?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Closes the port
        /// </summary>
        public void ClosePort()
        {   
            try
            {
                if (mCommThread != null)
                {
                    // Disposing wakes the thread so it leaves its loop; nulling the field lets
                    // that thread, as it ends, still count as current, close the port and clear
                    // the running flag.
                    mCommThread.Dispose();
                    mCommThread = null;
                }
                // The port is closed here as well, and any exception from either step is caught
                // and dropped.
                if (mComPort != null)
                    mComPort.ClosePort();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Receives data from port without sending anything
        /// </summary>
        /// <param name="_clearInBuffer">True: clears input buffer before waiting for answer</param>
        /// <param name="_maxWaitTimeMs">Time to wait for answer</param>
        public byte[] ReceiveOnly(bool _clearInBuffer, int _maxWaitTimeMs = Int32.MinValue)
        {
            // Returns null when the port is not open or no thread exists; a negative wait time,
            // including the default Int32.MinValue, means Timeout is used.
            if (!IsOpen || mCommThread == null)
                return null;
            return mCommThread.ReceiveOnly(_clearInBuffer, _maxWaitTimeMs < 0 ? Timeout : _maxWaitTimeMs);
        }

        /// <summary>
        /// Sends bytes to the port and waits for answer
        /// </summary>
        /// <param name="_cmdToSend">Bytes to send</param>
        /// <param name="_isZendenixProt">True: Zendenix protocol. False: v4 protocol</param>
        /// <param name="_maxWaitTimeMs">Max time to wait for an answer</param>
        public byte[] SendAndReceive(byte[] _cmdToSend, bool _isZendenixProt, int _maxWaitTimeMs = Int32.MinValue)
        {
            if (!IsOpen || mCommThread == null)
                return null;
            // The Bluetooth flag is passed so the thread can add a sequence number; the result is
            // null on a closed port, a timeout or a protocol error.
            return mCommThread.SendAndReceive(_cmdToSend, mIsBtDevice, _isZendenixProt, _maxWaitTimeMs < 0 ? Timeout : _maxWaitTimeMs);
        }

        /// <summary>
        /// Sends data to Reader, doesn't wait for an answer
        /// </summary>
        /// <param name="_cmdToSend">bytes to send</param>
        public void SendOnly(byte[] _cmdToSend)
        {
            if (!IsOpen || mCommThread == null)
                return;
            // Returns without sending when the port is not open; otherwise blocks for up to
            // Timeout ms until the thread has written the bytes.
            mCommThread.SendOnly(_cmdToSend, mIsBtDevice);
        }

        #region Communication Thread Class

        /// <summary>
        /// Thread class for communication
        /// </summary>
        private class ThreadClass_Communication
        {
            /// <summary>
            /// Constructor. Starts the thread.
            /// </summary>
            /// <param name="_parentInstance"></param>
            public ThreadClass_Communication(CommHandler _parentInstance)
            {
                mC_Dispose = false;
                mC_Parent = _parentInstance;
                // A background thread does not keep the process alive; it starts at once but first
                // blocks on mC_OpeningLock until the port has opened or the object is disposed.
                mC_ThreadObject = new Thread(() => ThreadFunction_Communication())
                {
                    Priority = ThreadPriority.Normal,
                    Name = "Communication Thread",
                    IsBackground = true
                };
                mC_ThreadObject.Start();
            }

            /// <summary>
            /// Opening of Port has finished
            /// </summary>
            public void OpenCompleted()
            {
                try
                {
                    // Releasing a semaphore whose count is already 1 throws
                    // SemaphoreFullException, which is caught, so calling this more than once has
                    // no effect.
                    mC_OpeningLock.Release();
                }
                catch
                {
                }
            }

            /// <summary>
            /// Disposes the thread object
            /// </summary>
            public void Dispose()
            {
                // The flag is set before the releases, so whichever wait the thread is blocked in,
                // it sees the flag after waking and ends its loop.
                mC_Dispose = true;
                try
                {
                    // wake a thread still waiting for the port to open, so that it ends
                    mC_OpeningLock.Release();
                }
                catch
                {
                }
                try
                {
                    mC_StartSendLock.Release();
                }
                catch
                {
                }
                try
                {
                    // Wakes a caller blocked on the current request, which then returns whatever
                    // mC_AnswerBytes holds at that moment.
                    mC_WaitAnswerLock.Release();
                }
                catch
                {
                }
            }

            /// <summary>
            /// Sends data to Reader and waits for an answer
            /// </summary>
            /// <param name="_cmdToSend">bytes to send</param>
            /// <param name="_isBtDevice">The port is bluetooth is true</param>
            /// <param name="_isZendenixProt">True: Zendenix protocol. False: v4 protocol</param>
            /// <param name="_maxWaitTimeMs">Time to wait for answer</param>
            public byte[] SendAndReceive(byte[] _cmdToSend, bool _isBtDevice, bool _isZendenixProt, int _maxWaitTimeMs)
            {
                try
                {
                    // The lock serializes requests: only one request's fields exist at a time, and
                    // a second caller waits until the first has returned or timed out.
                    lock (mC_PublicMethodLock)
                    {
                        if (mC_Parent != null && mC_Parent.IsOpen)
                        {
                            mC_CmdToSend = _cmdToSend;
                            // v4 commands longer than 7 bytes get an updated sequence number;
                            // Protocol_3000 STX commands get one only on Bluetooth. A null or
                            // empty command throws here, is caught, and the method returns null.
                            if (_cmdToSend[0] == (byte) Protocol_v4.ProtocolConstants.StartByte &&
                                _cmdToSend.Length > 7)
                            {
                                mC_CmdToSend = Protocol_v4.GetCmdWithUpdatedSeqNum(_cmdToSend);
                            }
                            else if (_isBtDevice && _cmdToSend[0] == (byte) Protocol_3000.ProtocolConstants.STX)
                            {
                                mC_CmdToSend = Protocol_3000.GetCmdWithSeqNum(_cmdToSend);
                            }
                            mC_IsZendenixProtocol = _isZendenixProt;
                            mC_MaxWaitTimeMs = _maxWaitTimeMs;
                            // Input is cleared before sending so stale bytes are not taken as the
                            // answer, and the sequence number check is kept on.
                            mC_ClearInBuffer = true;
                            mC_SkipSeqNumCheck = false;
                            mC_AnswerBytes = null;
                            mC_Receive = true;
                            // A new answer semaphore for each request; the thread copies it right
                            // after waking, so it releases the semaphore of the request that woke
                            // it.
                            mC_WaitAnswerLock = new SemaphoreSlim(0, 1);
                            mC_StartSendLock.Release();
                            try
                            {
                                // On timeout null is returned; the thread's own read loop uses the
                                // same wait time but counts it from when it starts reading.
                                if (!mC_WaitAnswerLock.Wait(_maxWaitTimeMs))
                                    return null; // no answer in time
                            }
                            catch
                            {
                            }

                            // Null here if the wait was ended by Dispose rather than by a finished
                            // answer.
                            return mC_AnswerBytes;
                        }
                    }
                }
                catch
                {
                }

                return null;
            }

            /// <summary>
            /// Sends data to Reader and does NOT wait for answer
            /// </summary>
            /// <param name="_cmdToSend">bytes to send</param>
            /// <param name="_isBtDevice">The port is bluetooth is true</param>
            public void SendOnly(byte[] _cmdToSend, bool _isBtDevice)
            {
                try
                {
                    lock (mC_PublicMethodLock)
                    {
                        if (mC_Parent != null && mC_Parent.IsOpen)
                        {
                            mC_CmdToSend = _cmdToSend;
                            if (_cmdToSend[0] == (byte) Protocol_v4.ProtocolConstants.StartByte &&
                                _cmdToSend.Length > 7)
                            {
                                mC_CmdToSend = Protocol_v4.GetCmdWithUpdatedSeqNum(_cmdToSend);
                            }
                            else if (_isBtDevice && _cmdToSend[0] == (byte) Protocol_3000.ProtocolConstants.STX)
                            {
                                mC_CmdToSend = Protocol_3000.GetCmdWithSeqNum(_cmdToSend);
                            }
                            // Send-only settings: nothing is received and the input buffer is left
                            // alone, so the thread releases the answer semaphore right after
                            // writing.
                            mC_IsZendenixProtocol = false;
                            // sending only:
                            mC_MaxWaitTimeMs = 0;
                            mC_ClearInBuffer = false;
                            mC_SkipSeqNumCheck = false;
                            mC_AnswerBytes = null;
                            mC_Receive = false;
                            mC_WaitAnswerLock = new SemaphoreSlim(0, 1);
                            mC_StartSendLock.Release();

                            // wait until the thread has sent the command, so that a following command does not overwrite it
                            try
                            {
                                // The result of the wait is ignored: after Timeout ms the call
                                // returns whether or not the bytes were written.
                                mC_WaitAnswerLock.Wait(mC_Parent.Timeout);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Waits for data from Reader. Doesn't sends any data!
            /// </summary>
            /// <param name="_clearInBuffer">True: clears input buffer before waiting for answer</param>
            /// <param name="_maxWaitTimeMs">Time to wait for answer</param>
            public byte[] ReceiveOnly(bool _clearInBuffer, int _maxWaitTimeMs)
            {
                try
                {
                    lock (mC_PublicMethodLock)
                    {
                        if (mC_Parent != null && mC_Parent.IsOpen)
                        {
                            // A null command makes the thread write nothing and only read; the
                            // sequence number check is skipped because no request was sent.
                            mC_CmdToSend = null;
                            mC_IsZendenixProtocol = false;
                            mC_MaxWaitTimeMs = _maxWaitTimeMs;
                            mC_ClearInBuffer = _clearInBuffer;
                            mC_SkipSeqNumCheck = true;
                            mC_AnswerBytes = null;
                            mC_Receive = true;
                            mC_WaitAnswerLock = new SemaphoreSlim(0, 1);
                            mC_StartSendLock.Release();
                            try
                            {
                                if (!mC_WaitAnswerLock.Wait(_maxWaitTimeMs))
                                    return null; // no answer in time
                            }
                            catch
                            {
                            }

                            return mC_AnswerBytes;
                        }
                    }
                }
                catch
                {
                }

                return null;
            }

            /// <summary>
            /// Volatile so the thread reads the current value after each wake, not a cached one.
            /// </summary>
            private volatile bool mC_Dispose;
            private readonly CommHandler mC_Parent;
            private readonly System.Threading.Thread mC_ThreadObject;

            /// <summary>
            /// Released once, by OpenCompleted or Dispose, to let the thread past its start-up
            /// wait.
            /// </summary>
            private SemaphoreSlim mC_OpeningLock = new SemaphoreSlim(0, 1);
            /// <summary>
            /// Released once per request to let the thread run one pass of its loop.
            /// </summary>
            private SemaphoreSlim mC_StartSendLock = new SemaphoreSlim(0, 1);
            private SemaphoreSlim mC_WaitAnswerLock = new SemaphoreSlim(0, 1); // a new one for each request, so that a late answer to an earlier request ends no later wait
            private readonly object mC_PublicMethodLock = new object();
            /// <summary>
            /// Request fields are written by a public method under the lock before mC_StartSendLock
            /// is released and read by the thread after it wakes; mC_AnswerBytes is written by the
            /// thread before it releases the answer semaphore.
            /// </summary>
            private byte[] mC_CmdToSend;
            private bool mC_IsZendenixProtocol;
            private int mC_MaxWaitTimeMs;
            private bool mC_ClearInBuffer = true;
            private bool mC_SkipSeqNumCheck;
            private bool mC_Receive;
            private byte[] mC_AnswerBytes;

            /// <summary>
            /// Function of the communication thread. Sends and waits for answer
            /// </summary>
            private void ThreadFunction_Communication()
            {
                if (mC_Parent == null)
                    return;

                try
                {
                    // Waits with no time limit; only OpenCompleted or Dispose can end this wait.
                    mC_OpeningLock.Wait();
                }
                catch
                {
                }

                // If the object was disposed or the port did not open, the thread ends here
                // without setting the running flag and without reaching the port-closing code
                // below.
                if (mC_Dispose) // Object disposed?
                    return;
                if (mC_Parent.mComPort == null) // Port object initialized?
                    return;
                if (!mC_Parent.mComPort.IsOpen) // Serial Port not open?
                    return;

                // This flag is what makes IsOpen true and ends WaitUntilCommThreadRuns.
                mC_Parent.mCommThreadRunning = true;

                var dataList = new List<byte>();

                
                // Each pass serves one request; the loop ends when the port starts closing, on
                // disposal, or on any exception.
                while (!mC_Parent.mComPort.IsClosing)
                {
                    if (mC_Dispose) // Object disposed?
                        break;
                    try
                    {
                        mC_StartSendLock.Wait();
                        // Local copy so this pass releases the semaphore of the request that woke
                        // it, even if a later request replaces the field.
                        SemaphoreSlim waitAnswerLock = mC_WaitAnswerLock;

                        if (mC_Dispose) // Object disposed?
                            break;
                        if (mC_Parent.mComPort.IsClosing)
                            break;

                        if (mC_ClearInBuffer)
                            ClearReceiveData();

                        var dataToSend = mC_CmdToSend;

                        // ReceiveOnly passes null, so nothing is written for it.
                        if (dataToSend != null && dataToSend.Length > 0)
                        {
                            mC_Parent.mComPort.WriteBytes(dataToSend);
                        }

                        if (!mC_Receive) // Only send data, don't wait for an answer
                        {
                            // the command has been sent, the waiting caller may go on
                            try
                            {
                                waitAnswerLock.Release();
                            }
                            catch
                            {
                            }
                            continue;
                        }
                        if (mC_Dispose) // Object disposed?
                            break;

                        dataList.Clear();

                        // The do-while runs at least once and repeats until the answer is
                        // complete, a protocol error occurs, or mC_MaxWaitTimeMs has passed; in
                        // the last two cases nothing is released, so the caller's own wait times
                        // out.
                        DateTime startDt = DateTime.Now;
                        int expectedLength = 0;
                        do
                        {
                            if (mC_Parent.mProtocolCheckDisable)
                            {
                                // Drains all bytes available now and answers with the first
                                // non-empty batch, which can be only part of a reply.
                                while (mC_Parent.mComPort.BytesAvailable > 0)
                                {
                                    dataList.AddRange(mC_Parent.mComPort.ReadBytesAvailable());
                                }

                                if (dataList.Count > 0)
                                {
                                    mC_AnswerBytes = dataList.ToArray();
                                    waitAnswerLock.Release();
                                    break;
                                }
                                else
                                {
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                // Collects exactly NoLrcNoData header bytes first, never more, so
                                // that the full expected length can be worked out from them.
                                if (dataList.Count < (int) Protocol_v4.AnswerResponseLength.NoLrcNoData)
                                {
                                    while (mC_Parent.mComPort.BytesAvailable > 0)
                                    {
                                        // Reads no more than the header still lacks: if the header
                                        // length were 6 and 4 bytes were held, at most 2 would be
                                        // read even with 10 available.
                                        int byteCount = (int) Protocol_v4.AnswerResponseLength.NoLrcNoData - dataList.Count;
                                        if (byteCount <= 0)
                                            break;
                                        int avail = mC_Parent.mComPort.BytesAvailable;
                                        if (byteCount > avail)
                                            byteCount = avail;
                                        if (byteCount > 0)
                                        {
                                            dataList.AddRange(mC_Parent.mComPort.ReadBytes(byteCount));
                                        }
                                    }
                                }
                                else
                                {
                                    // Get expected length of answer
                                    expectedLength =
                                        ProtocolCheck.GetExpectedLength(dataList.ToArray(), mC_IsZendenixProtocol);

                                    // -1 from the length check ends reading without an answer, so
                                    // the caller's wait runs out and it gets null.
                                    if (expectedLength == -1) // Protocol error?
                                        break;

                                    int byteCount = expectedLength - dataList.Count;
                                    // Asks for all remaining bytes at once; if fewer come back,
                                    // the count stays short and the next pass asks for the rest
                                    // after a 10 ms sleep.
                                    dataList.AddRange(mC_Parent.mComPort.ReadBytes(byteCount));

                                    // all received?
                                    if (dataList.Count >= expectedLength)
                                    {
                                        // Turns the raw bytes into the answer, with the sequence
                                        // number check skipped for ReceiveOnly; null means a
                                        // protocol error, and again nothing is released.
                                        mC_AnswerBytes = ProtocolCheck.GetAnswerBytes(dataList.ToArray(), mC_IsZendenixProtocol,
                                            mC_SkipSeqNumCheck);

                                        if (mC_AnswerBytes == null) // Protocol error?
                                            break;

                                        waitAnswerLock.Release();
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(10);
                                    }
                                }
                            }
                        } while ((DateTime.Now - startDt).TotalMilliseconds < mC_MaxWaitTimeMs);
                    }
                    catch
                    {
                        // Any exception ends the whole loop, which leads to the port being closed
                        // below.
                        break;
                    }
                }

                try
                {
                    // The port is closed only when this thread is still current or none is
                    // registered, so a thread replaced by a reopen does not close the new
                    // connection.
                    if (mC_Parent != null && mC_Parent.mComPort != null && mC_Parent.mComPort.IsOpen && (mC_Parent.mCommThread == null || mC_Parent.mCommThread == this))
                    {
                        mC_Parent.mComPort.ClosePort();
                    }
                }
                catch
                {
                }

                // a thread replaced by a newer one (the port reopened) leaves the port (closed above only by this thread) and the running flag to it
                if (mC_Parent.mCommThread == null || mC_Parent.mCommThread == this)
                    mC_Parent.mCommThreadRunning = false;
            }

            /// <summary>
            /// Clears the Receive Data
            /// </summary>
            private void ClearReceiveData()
            {
                try
                {
                    // Reads and discards every byte waiting in the input buffer; errors are
                    // ignored.
                    mC_Parent.mComPort.ReadBytesAvailable();
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}
