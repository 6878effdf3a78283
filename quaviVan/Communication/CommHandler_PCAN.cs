/*
 * Sends reader commands over a serial or USB port, wrapped in a PCAN frame addressed with
 * RemotePcanAddr and LocalPcanAddr, and returns the unwrapped answers. Each open creates a nested
 * worker whose background thread waits for the port to open, sets the running flag behind IsOpen
 * and then serves one request at a time. A public call stores its request under a lock, signals
 * the thread with one semaphore and waits on a fresh answer semaphore. After each write the thread
 * reads back the port's echo of the command and compares it. It then collects a 16-byte header,
 * asks Protocol_PCAN for the full frame length, reads the remainder and parses the frame.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using quaviVan.Protocols;
using quaviVan.Utils;
using quaviVan.Interfaces;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Communication
{
    /// <summary>
	/// Provides functionality to communicate via PCAN.
	/// </summary>
	internal class CommHandler_PCAN : ICommunicationHandler
    {
        /// <summary>
        /// Assigned only by the constructor: a serial port opened by name, or a USB port.
        /// </summary>
        private IComPort mComPort;
        /// <summary>
        /// Replaced on every open and set to null by ClosePort. An ending thread uses it to tell
        /// whether it is still the current worker.
        /// </summary>
        private ThreadClass_Communication mCommThread;
        /// <summary>
        /// True only while the current worker thread is serving requests. IsOpen depends on it, so
        /// a port that is open but has no running thread is reported as not open.
        /// </summary>
        private bool mCommThreadRunning;
        /// <summary>
        /// When true, the receive loop returns raw bytes instead of reading a header-sized frame
        /// and parsing it. The echo comparison still happens.
        /// </summary>
        private bool mProtocolCheckDisable;

        /// <summary>
        /// PCAN-LAN gateway: PCAN address of local PC.
        /// </summary>
        public uint LocalPcanAddr { get; set; }
        /// <summary>
        /// PCAN-LAN gateway: PCAN address of remote reader.
        /// </summary>
        public uint RemotePcanAddr { get; set; }
        /// <summary>
        /// Indicates whether port is open.
        /// </summary>
        public bool IsOpen { get { return mComPort != null && mComPort.IsOpen && mCommThreadRunning; } }
        /// <summary>
        /// Indicates whether port is currently being opened.
        /// </summary>
        public bool IsOpening { get { return mComPort != null && mComPort.IsOpening; } }
        /// <summary>
        /// Gets or sets timeout time for sending and receiving commands in millisec.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// The internal parameters of the reader.
        /// </summary>
        public ReaderParameters InternalReaderParams { get; set; } = new ReaderParameters();

        /// <summary>
        /// Gets or sets DTR signal in order to provide reader-feedback over some serial ports.
        /// </summary>
        public bool DtrEnable
        {
            // Returns false when no port exists, while the setter throws in the same situation.
            get
            {
                return mComPort != null && mComPort.DtrEnable;
            }
            set
            {
                if (mComPort != null)
                {
                    mComPort.DtrEnable = value;
                }
                else
                    throw new InvalidOperationException("Serial Port not initialized!");
            }
        }
        /// <summary>
        /// Gets or sets RTS signal.
        /// </summary>
        public bool RtsEnable
        {
            // Same null handling as DtrEnable.
            get
            {
                return mComPort != null && mComPort.RtsEnable;
            }
            set
            {
                if (mComPort != null)
                {
                    mComPort.RtsEnable = value;
                }
                else
                    throw new InvalidOperationException("Serial Port not initialized!");
            }
        }

        /// <summary>
        /// Sets the Baudrate (only supported on some ports).
        /// </summary>
        public int Baudrate
        {
            set
            {
                // Exceptions from the port while the rate is set are swallowed, so an unapplied
                // rate goes unnoticed.
                try
                {
                    if (mComPort != null)
                        mComPort.BaudRate = value;
                }
                catch { }
            }
        }

        /// <summary>
        /// Indicates whether or not to check protocol version 3000.
        /// </summary>
        public bool ProtocolCheckDisable
        {
            // Backed by mProtocolCheckDisable, which the worker thread reads on every poll, so a
            // change affects a request that is already running.
            get { return mProtocolCheckDisable; }
            set { mProtocolCheckDisable = value; }
        }

        /// <summary>
        /// Occurs when port opening has finished.
        /// </summary>
        public event EventHandler OpenPortThreadFinished;

        /// <summary>
        /// Initializes a new instance of the CommHandler_PCAN class.
        /// </summary>
        public CommHandler_PCAN(int _portType,
                                string _portName,
                                uint _pcanLocalAddr,
                                uint _pcanRemoteAddr)
        {
            // Default wait in milliseconds, used when a caller passes a negative wait.
            Timeout = 1000;

            // The serial port uses _portName, and the USB port ignores it. Any other type leaves
            // mComPort null, and the check below throws.
            switch (_portType)
            {
                case (int) quaviVan.ReaderV5.PortType.SerialPort:
                    mComPort = new SerialComPort(_portName);
                    break;
                case (int) quaviVan.ReaderV5.PortType.USB:
                    mComPort = new UsbComPort();
                    break;
            }
            if (mComPort == null)
                throw new InvalidOperationException("Port type not supported");

            LocalPcanAddr = _pcanLocalAddr;
            RemotePcanAddr = _pcanRemoteAddr;
            // Lets OpenPortStart complete later: the port's event reaches
            // ComPort_OpenPortThreadFinished, which wakes the worker thread.
            mComPort.OpenPortThreadFinished += ComPort_OpenPortThreadFinished;
        }

        /// <summary>
        /// Runs if the handler is collected without ClosePort. It wakes the worker thread so that
        /// it ends, closes the port and detaches the handler, and swallows all exceptions because
        /// finalizers must not throw.
        /// </summary>
        ~CommHandler_PCAN()
        {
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
        /// Opens communication port.
        /// </summary>
        public void OpenPort()
        {
            // Returns quietly while an open is still pending and throws if the handler is already
            // open. Both conditions include the running worker thread, not just the port state.
            if (IsOpening)
                return;
            if (IsOpen)
                throw new InvalidOperationException("Port is already open");

            // The old worker is disposed so that its thread, possibly still parked on the open
            // signal, wakes and exits rather than outliving the new one.
            if (mCommThread != null)
                mCommThread.Dispose();
            mCommThread = new ThreadClass_Communication(this);

            // OpenCompleted is called after this returns, whether or not the open worked. If the
            // port is not open by then, the worker thread returns without setting the running
            // flag, and IsOpen stays false.
            mComPort.OpenPort();
            // communication thread is started once port is opened and will stop once port is closed
            mCommThread.OpenCompleted();

            // give thread a chance to start
            System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// Opens communication port.
        /// </summary>
        public async Task OpenPortAsync()
        {
            // Same sequence as OpenPort, with the port's open and the start delay awaited instead
            // of blocking.
            if (IsOpening)
                return;
            if (IsOpen)
                throw new InvalidOperationException("Port is already open");

            if (mCommThread != null)
                mCommThread.Dispose();
            mCommThread = new ThreadClass_Communication(this);

            await mComPort.OpenPortAsync();
            // communication thread is started once port is opened and will stop once port is closed
            mCommThread.OpenCompleted();

            // give thread a chance to start
            await Task.Delay(10);
        }

        /// <summary>
        /// Starts opening of communication port.
        /// </summary>
        public void OpenPortStart()
        {
            // Only starts the open. The worker stays parked until the port raises
            // OpenPortThreadFinished and the handler below signals it.
            if (IsOpening)
                return;
            if (IsOpen)
                throw new InvalidOperationException("Port is already open");

            if (mCommThread != null)
                mCommThread.Dispose();
            mCommThread = new ThreadClass_Communication(this);

            mComPort.OpenPortStart();
        }

        // port thread finished
        private void ComPort_OpenPortThreadFinished(object sender, EventArgs e)
        {
            // Ignores events from any port other than the current one. A repeated signal to the
            // worker is absorbed because OpenCompleted swallows a release on a full semaphore.
            if (sender is IComPort)
            {
                if ((sender as IComPort) != mComPort)
                    return;

                // communication thread is started once port is opened and will stop once port is closed
                if (mCommThread != null)
                    mCommThread.OpenCompleted();

                // The event is passed on with this handler as sender and without checking the
                // outcome, so subscribers should read IsOpen.
                if (OpenPortThreadFinished != null)
                    OpenPortThreadFinished(this, e);
            }
        }

        /// <summary>
        /// Closes communication port.
        /// </summary>
        public void ClosePort()
        {
            // Detaching the worker before closing the port lets its ending thread see mCommThread
            // as null, count itself as current and clear mCommThreadRunning. Errors are swallowed.
            try
            {
                if (mCommThread != null)
                {
                    mCommThread.Dispose();
                    mCommThread = null;
                }
                if (mComPort != null)
                    mComPort.ClosePort();
            }
            catch
            { }
        }

        /// <summary>
        /// Receives answer only.
        /// </summary>
        /// <param name="_clearInBuffer">If true the input buffer will be cleared before communcation.</param>
        /// <param name="_maxWaitTimeMs">Maximum time to wait for answer in millisec. Leave empty to use property Timeout.</param>
        public byte[] ReceiveOnly(bool _clearInBuffer, int _maxWaitTimeMs = int.MinValue)
        {
            // Returns null at once when the handler is not open. A negative wait means Timeout, so
            // with defaults ReceiveOnly(true) waits up to 1000 ms.
            if (IsOpen && mCommThread != null)
                return mCommThread.ReceiveOnly(_clearInBuffer, _maxWaitTimeMs < 0 ? Timeout : _maxWaitTimeMs);

            return null;
        }

        /// <summary>
        /// Sends a command and receives the answer.
        /// </summary>
        /// <param name="_cmdToSend">Command as array of bytes.</param>
        /// <param name="_maxWaitTimeMs">Maximum time to wait for answer in millisec. Leave empty to use property Timeout.</param>
        public byte[] SendAndReceive(byte[] _cmdToSend, bool _isZendenixProt, int _maxWaitTimeMs = int.MinValue)
        {
            // Same wait fallback and null result as ReceiveOnly. The worker adds the sequence
            // number and the PCAN frame.
            if (IsOpen && mCommThread != null)
                return mCommThread.SendAndReceive(_cmdToSend, _maxWaitTimeMs < 0 ? Timeout : _maxWaitTimeMs);

            return null;
        }

        /// <summary>
        /// Sends a command.
        /// </summary>
        public void SendOnly(byte[] _cmdToSend)
        {
            // Returns after the worker has written the command and seen its echo, or after Timeout
            // ms.
            if (IsOpen && mCommThread != null)
                mCommThread.SendOnly(_cmdToSend);
        }

        #region ThreadClass_Communication

        /// <summary>
        /// The worker and its thread for one open. Requests travel through the mC_ fields, one at a
        /// time, guarded by mC_PublicMethodLock, with one semaphore to start the thread and a
        /// per-request one to wake the caller.
        /// </summary>
        private class ThreadClass_Communication
        {
            /// <summary>
            /// Volatile because Dispose sets it on the caller's thread while the worker thread
            /// polls it.
            /// </summary>
            private volatile bool mC_Dispose = false;
            private readonly CommHandler_PCAN mC_Parent;
            private readonly Thread mC_ThreadObject;
            // stuff for threads communication
            private byte[] mC_CmdToSend;
            /// <summary>
            /// How long the receive loop polls, counted from when it starts listening. It does not
            /// include the echo wait.
            /// </summary>
            private int mC_MaxWaitTimeMs;
            /// <summary>
            /// Handed to the PCAN answer parser. It is true only for ReceiveOnly.
            /// </summary>
            private bool mC_SkipSeqNumCheck;
            /// <summary>
            /// False only for SendOnly, whose request ends after the write and the echo check.
            /// </summary>
            private bool mC_Receive;
            /// <summary>
            /// Set by the thread before it releases the caller. A null value means nothing usable
            /// was parsed.
            /// </summary>
            private byte[] mC_AnswerBytes;
            /// <summary>
            /// When true, pending input is dropped before the write, so the echo and the answer are
            /// read from a clean buffer.
            /// </summary>
            private bool mC_ClearInBuffer = true;

            /// <summary>
            /// Each semaphore starts at 0 with a maximum of 1. A release on one that is already
            /// full throws, and every releasing method here swallows that exception.
            /// </summary>
            private SemaphoreSlim mC_OpeningLock = new SemaphoreSlim(0, 1);
            /// <summary>
            /// Released once per request and by Dispose. The thread waits on it at the top of each
            /// loop pass.
            /// </summary>
            private SemaphoreSlim mC_StartSendLock = new SemaphoreSlim(0, 1);
            private SemaphoreSlim mC_WaitAnswerLock = new SemaphoreSlim(0, 1); // a new one for each request, so that a late answer to an earlier request ends no later wait
            /// <summary>
            /// Held across the whole request, including the caller's wait, so a second caller
            /// blocks until the first one has its answer or has timed out.
            /// </summary>
            private readonly object mC_PublicMethodLock = new object();

            /// <summary>
            /// The thread starts immediately but waits on mC_OpeningLock. As a background thread,
            /// it does not keep the process alive while parked.
            /// </summary>
            public ThreadClass_Communication(CommHandler_PCAN _parentInstance)
            {
                mC_Dispose = false;
                mC_Parent = _parentInstance;

                // init thread
                mC_ThreadObject = new Thread(delegate () { ThreadFunction_Communication(); })
                {
                    Priority = ThreadPriority.Normal,
                    Name = "Communication Thread",
                    IsBackground = true
                };
                mC_ThreadObject.Start();
            }

            public void OpenCompleted()
            {
                try
                {
                    // A second release while the count is 1 throws and is swallowed, so duplicate
                    // open signals are harmless.
                    mC_OpeningLock.Release();
                }
                catch { }
            }

            public void Dispose()
            {
                // Set before the releases, so that whichever wait the thread wakes from, it exits.
                mC_Dispose = true;
                try
                {
                    // wake a thread still waiting for the port to open, so that it ends
                    mC_OpeningLock.Release();
                }
                catch { }
                try
                {
                    mC_StartSendLock.Release();
                }
                catch { }
                try
                {
                    // Releases only the current answer semaphore, which lets a blocked caller
                    // return early.
                    mC_WaitAnswerLock.Release();
                }
                catch { }
            }

            /// <summary>
            /// Returns null if the parent is not open, if the command is null or empty (indexing it
            /// throws into the outer catch), if the wait runs out, or if the echo or the reply is
            /// rejected, because none of those cases releases the caller.
            /// </summary>
            public byte[] SendAndReceive(byte[] _cmdToSend, int _maxWaitTimeMs)
            {
                try
                {
                    lock (mC_PublicMethodLock)
                    {
                        if (mC_Parent != null)
                        {
                            if (mC_Parent.IsOpen)
                            {
                                byte[] cmdToSend = _cmdToSend;
                                // A command starting with the v4 start byte and longer than 7
                                // bytes, or with the 3000 STX byte, is rewritten by that
                                // protocol's sequence-number helper. Anything else is sent
                                // unchanged.
                                if (_cmdToSend[0] == (byte) Protocol_v4.ProtocolConstants.StartByte && _cmdToSend.Length > 7)
                                {
                                    cmdToSend = Protocol_v4.GetCmdWithUpdatedSeqNum(_cmdToSend);
                                }
                                else if (_cmdToSend[0] == (byte) Protocol_3000.ProtocolConstants.STX)
                                {
                                    cmdToSend = Protocol_3000.GetCmdWithSeqNum(_cmdToSend);
                                }

                                // Only a PCAN frame is built here, with the remote address first
                                // and then the local one.
                                mC_CmdToSend = Protocol_PCAN.GetCommandToSend(mC_Parent.RemotePcanAddr,
                                    mC_Parent.LocalPcanAddr,
                                    cmdToSend);
                                // All fields are written before mC_StartSendLock is released, so
                                // the thread always reads a complete request.
                                mC_MaxWaitTimeMs = _maxWaitTimeMs;
                                mC_ClearInBuffer = true;
                                mC_SkipSeqNumCheck = false;
                                mC_AnswerBytes = null;
                                mC_Receive = true;
                                // Created before the release because the thread takes its
                                // reference to the answer semaphore right after waking.
                                mC_WaitAnswerLock = new SemaphoreSlim(0, 1);
                                mC_StartSendLock.Release();

                                try
                                {
                                    // Its length matches the thread's receive poll, but the thread
                                    // spends up to 400 ms on the echo first, so a reply that
                                    // arrives late in that window can be lost to this timeout.
                                    if (!mC_WaitAnswerLock.Wait(_maxWaitTimeMs))
                                        return null; // no answer in time
                                }
                                catch { }
                                return mC_AnswerBytes;
                            }
                        }
                    }
                }
                catch { }

                return null;
            }

            /// <summary>
            /// Built like SendAndReceive, but marked send-only and with the input buffer kept, so
            /// data already received remains for a later ReceiveOnly.
            /// </summary>
            public void SendOnly(byte[] _cmdToSend)
            {
                try
                {
                    lock (mC_PublicMethodLock)
                    {
                        if (mC_Parent != null)
                        {
                            if (mC_Parent.IsOpen)
                            {
                                byte[] cmdToSend = _cmdToSend;
                                if (_cmdToSend[0] == (byte) Protocol_v4.ProtocolConstants.StartByte && _cmdToSend.Length > 7)
                                {
                                    cmdToSend = Protocol_v4.GetCmdWithUpdatedSeqNum(_cmdToSend);
                                }
                                else if (_cmdToSend[0] == (byte) Protocol_3000.ProtocolConstants.STX)
                                {
                                    cmdToSend = Protocol_3000.GetCmdWithSeqNum(_cmdToSend);
                                }

                                mC_CmdToSend = Protocol_PCAN.GetCommandToSend(mC_Parent.RemotePcanAddr,
                                    mC_Parent.LocalPcanAddr,
                                    cmdToSend);
                                // Unused for this request, because the thread skips the receive
                                // loop.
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
                                    // The result is ignored. If the echo check fails, the thread
                                    // never releases this semaphore, so the call always lasts
                                    // Timeout ms.
                                    mC_WaitAnswerLock.Wait(mC_Parent.Timeout);
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch { }
            }

            /// <summary>
            /// Sends nothing and reads a single frame. Passing false for _clearInBuffer lets a
            /// reply that arrived after an earlier SendOnly be returned.
            /// </summary>
            public byte[] ReceiveOnly(bool _clearInBuffer, int _maxWaitTimeMs)
            {
                try
                {
                    lock (mC_PublicMethodLock)
                    {
                        if (mC_Parent != null)
                        {
                            if (mC_Parent.IsOpen)
                            {
                                mC_CmdToSend = null;
                                mC_MaxWaitTimeMs = _maxWaitTimeMs;
                                mC_ClearInBuffer = _clearInBuffer;
                                // No command of its own was sent, so the parser is told to skip
                                // the sequence-number check.
                                mC_SkipSeqNumCheck = true;
                                mC_AnswerBytes = null;
                                mC_Receive = true;
                                mC_WaitAnswerLock = new SemaphoreSlim(0, 1);
                                mC_StartSendLock.Release();

                                try
                                {
                                    // Fails when the thread runs out of time or rejects the frame,
                                    // because neither case releases the semaphore.
                                    if (!mC_WaitAnswerLock.Wait(_maxWaitTimeMs))
                                        return null; // no answer in time
                                }
                                catch { }
                                return mC_AnswerBytes;
                            }
                        }
                    }
                }
                catch { }

                return null;
            }

            #region ThreadFunctions

            /// <summary>
            /// Runs once per worker. It waits for the open signal, serves requests until the port
            /// begins closing, Dispose is called or an exception escapes, and then closes the port
            /// if it is still the current worker.
            /// </summary>
            private void ThreadFunction_Communication()
            {
                if (mC_Parent == null)
                    return;

                try
                {
                    // wait until port is open
                    mC_OpeningLock.Wait();
                }
                catch { }

                // All three exits happen before mCommThreadRunning is set, so IsOpen remains false
                // and public calls return null.
                if (mC_Dispose)
                    return;
                if (mC_Parent.mComPort == null)
                    return;
                if (!mC_Parent.mComPort.IsOpen)
                    return;

                // From here IsOpen can be true and requests reach this thread.
                mC_Parent.mCommThreadRunning = true;

                // Holds the bytes of the frame being assembled. It is cleared at the start of each
                // receive.
                List<byte> waitingBytes = new List<byte>();

                while (!mC_Parent.mComPort.IsClosing) // run thread while port is open
                {
                    if (mC_Dispose)
                        break;

                    try
                    {
                        mC_StartSendLock.Wait();
                        // The local copy makes every release in this pass target the semaphore of
                        // the request being served.
                        SemaphoreSlim waitAnswerLock = mC_WaitAnswerLock;
                        if (mC_Dispose)
                            break;
                        if (mC_Parent.mComPort.IsClosing)
                            break;

                        if (mC_ClearInBuffer)
                            ClearReceiveData();

                        // send command
                        if (mC_CmdToSend != null)
                        {
                            if (mC_CmdToSend.Length > 0)
                            {
                                mC_Parent.mComPort.WriteBytes(mC_CmdToSend);
                                // The port must first hand back an exact copy of the command. If
                                // it does not within 400 ms, the request is abandoned without
                                // releasing the caller, and the thread goes back to wait for the
                                // next request.
                                if (!ReceiveEcho(mC_CmdToSend))
                                    continue;
                            }
                        }

                        // receive answer
                        if (mC_Receive)
                        {
                            if (mC_Dispose)
                                break;

                            waitingBytes.Clear();
                            DateTime startDt = DateTime.Now;
                            // The full frame length reported by Protocol_PCAN once the header is
                            // complete.
                            int expectedLength = 0;
                            do
                            {
                                // Raw mode returns whatever has arrived by the first non-empty
                                // poll, without waiting for a complete frame.
                                if (mC_Parent.mProtocolCheckDisable)
                                {
                                    while (mC_Parent.mComPort.BytesAvailable > 0)
                                    {
                                        waitingBytes.AddRange(mC_Parent.mComPort.ReadBytesAvailable());
                                    }
                                    if (waitingBytes.Count > 0)
                                    {
                                        mC_AnswerBytes = waitingBytes.ToArray();
                                        waitAnswerLock.Release();
                                        break;
                                    }

                                    System.Threading.Thread.Sleep(10);
                                    if ((DateTime.Now - startDt).TotalMilliseconds >= mC_MaxWaitTimeMs)
                                        break;
                                }
                                else
                                {
                                    // Number of header bytes collected before the frame length is
                                    // asked for. While fewer have arrived, this branch does not
                                    // sleep, so it polls continuously until the header is complete
                                    // or the wait runs out.
                                    const int FRAME_REC_DATA = 16;
                                    if (waitingBytes.Count < FRAME_REC_DATA)
                                    {
                                        while (mC_Parent.mComPort.BytesAvailable > 0)
                                        {
                                            // Reads no more than the bytes still missing, so no
                                            // byte beyond the header is taken early. For example,
                                            // with 10 bytes held and 20 available, 6 are read.
                                            int missing = FRAME_REC_DATA - waitingBytes.Count;
                                            if (missing <= 0)
                                                break;
                                            int available = mC_Parent.mComPort.BytesAvailable;
                                            if (missing > available)
                                                missing = available;
                                            if (missing > 0)
                                                waitingBytes.AddRange(mC_Parent.mComPort.ReadBytes(missing));
                                        }
                                    }
                                    else
                                    {
                                        // A value of -1 ends the request without an answer, so the
                                        // caller times out with null.
                                        expectedLength = Protocol_PCAN.GetExpectedLength(waitingBytes.ToArray());
                                        if (expectedLength == -1)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            // For example, a 16-byte header with an expected
                                            // length of 24 reads 8 more. If fewer come back, the
                                            // count stays below 24, and after a 10 ms sleep the
                                            // length is asked for again and the remainder is read.
                                            int length = expectedLength - waitingBytes.Count;
                                            waitingBytes.AddRange(mC_Parent.mComPort.ReadBytes(length));
                                            if (waitingBytes.Count >= expectedLength)
                                            {
                                                // The local PCAN address is passed before the remote
                                                // one, the reverse of the send order. A null result
                                                // ends the request without releasing the caller.
                                                mC_AnswerBytes = Protocol_PCAN.GetAnswerBytes(waitingBytes.ToArray(), mC_Parent.LocalPcanAddr, mC_Parent.RemotePcanAddr, mC_SkipSeqNumCheck);

                                                if (mC_AnswerBytes == null)
                                                {
                                                    break;
                                                }
                                                waitAnswerLock.Release();
                                                break;
                                            }
                                        }

                                        System.Threading.Thread.Sleep(10);
                                    }

                                    // Covers both branches. The timeout is measured from the start
                                    // of the receive, after the echo check.
                                    if ((DateTime.Now - startDt).TotalMilliseconds >= mC_MaxWaitTimeMs)
                                        break;
                                }
                            } while (true);
                        }
                        else
                        {
                            // send only: the command has been sent, the waiting caller may go on
                            try
                            {
                                waitAnswerLock.Release();
                            }
                            catch { }
                        }
                    }
                    catch
                    {
                        // Any exception ends the thread, not just the request, so a failed port
                        // call leads to the port being closed below.
                        break;
                    }
                }

                // close port
                try
                {
                    // Reached on every exit from the loop, so an exception during a request also
                    // closes the port. Public calls then return null until the port is reopened.
                    if (mC_Parent != null && mC_Parent.mComPort != null && mC_Parent.mComPort.IsOpen && (mC_Parent.mCommThread == null || mC_Parent.mCommThread == this))
                        mC_Parent.mComPort.ClosePort();
                }
                catch { }

                // a thread replaced by a newer one (the port reopened) leaves the port (closed above only by this thread) and the running flag to it
                if (mC_Parent.mCommThread == null || mC_Parent.mCommThread == this)
                    mC_Parent.mCommThreadRunning = false;
            }

            /// <summary>
            /// Drops all pending input by reading it. Failures are ignored so that the request
            /// still goes ahead.
            /// </summary>
            private void ClearReceiveData()
            {
                try
                {
                    mC_Parent.mComPort.ReadBytesAvailable();
                }
                catch { }
            }

            /// <summary>
            /// Polls every 10 ms for up to 400 ms until at least as many bytes as were sent are
            /// available, then reads that many and compares them byte by byte with the command. Any
            /// exception counts as a mismatch. The 400 ms limit is fixed and independent of the
            /// request's wait time.
            /// </summary>
            private bool ReceiveEcho(byte[] _cmdSent)
            {
                DateTime startDt = DateTime.Now;
                try
                {
                    while ((DateTime.Now - startDt).TotalMilliseconds < 400)
                    {
                        System.Threading.Thread.Sleep(10);
                        if (mC_Parent.mComPort.BytesAvailable >= _cmdSent.Length)
                            break;
                    }
                    byte[] answer = mC_Parent.mComPort.ReadBytes(_cmdSent.Length);

                    return Compare.CompareByteArrays(_cmdSent, answer);
                }
                catch { }

                return false;
            }

            #endregion ThreadFunctions
        }

        #endregion ThreadClass_Communication
    }
}
