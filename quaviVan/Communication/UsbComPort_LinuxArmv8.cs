/*
 * Wraps the native USB-serial shared library named by FTDI_SO_NAME behind IComPort, so callers can
 * open, configure, read and write the device like a serial port. OpenPort registers the accepted
 * vendor/product ids and, when several devices are present, picks one by description. It then
 * opens that device and applies baud rate, framing, timeouts and control lines; ClosePort releases
 * the native handle. Every native call runs under mFtdiLibLock, and a non-null mFtdiHandle is the
 * only marker of an open port. OpenPortStart runs OpenPort on its own thread and raises
 * OpenPortThreadFinished at the end, while the volatile flags report progress to other threads.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using quaviVan.Interfaces;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Communication
{
    /// <summary>
    /// Class for using a USB COM port and accessing it as if it were serial port
    /// </summary>
    internal class UsbComPort_LinuxArmv8 : IComPort
    {
        #region Constants

        /// <summary>
        /// Every DllImport below binds to this file name, so the runtime's native loader must be
        /// able to resolve it on the target; a load failure surfaces as an exception on the first
        /// native call, which the surrounding empty catch blocks absorb.
        /// </summary>
        private const string FTDI_SO_NAME = "libftd2xx_armv8.so";

        private const UInt32 FT_LIST_NUMBER_ONLY = 0x80000000;
        private const UInt32 FT_LIST_BY_INDEX = 0x40000000;
        private const UInt32 FT_LIST_ALL = 0x20000000;

        /// <summary>
        /// OpenPort ORs the description selector with FT_LIST_BY_INDEX so the per-index query fills
        /// the buffer with the device description.
        /// </summary>
        private const UInt32 FT_OPEN_BY_SERIAL_NUMBER = 1;
        private const UInt32 FT_OPEN_BY_DESCRIPTION = 2;

        #endregion

        #region External Linux DLL imports

        /// <summary>
        /// Pointer overload, used with FT_LIST_NUMBER_ONLY so the native side writes the device
        /// count through pvArg1.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_ListDevices")]
        private static unsafe extern FT_STATUS FT_ListDevices(void* pvArg1,
                                                                void* pvArg2,
                                                                UInt32 dwFlags);

        /// <summary>
        /// Second binding of the same entry point: the index goes by value and the managed byte
        /// array is pinned for the call so the native side can write the description into it.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_ListDevices")]
        private static extern FT_STATUS FT_ListDevices(UInt32 pvArg1,
                                                        byte[] pvArg2,
                                                        UInt32 dwFlags);

        /// <summary>
        /// Registers one vendor/product id pair; OpenPort calls it for each accepted product id
        /// before any enumeration.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetVIDPID")]
        private static extern FT_STATUS FT_SetVIDPID(UInt32 vid, UInt32 pid);

        /// <summary>
        /// The second argument receives the new handle; OpenPort passes the address of a local and
        /// copies it to mFtdiHandle only on FT_OK.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_Open")]
        private static unsafe extern FT_STATUS FT_Open(UInt32 DeviceNr, void* m_HCom);

        /// <summary>
        /// Called only from ClosePort, under the lock and while IsOpen holds; its status is not
        /// inspected and the handle is nulled afterwards either way.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_Close")]
        private static unsafe extern FT_STATUS FT_Close(void* HCom);

        /// <summary>
        /// BytesRead reports how many bytes actually arrived, which can be fewer than BytesToRead
        /// once the read timeout set in OpenPort expires; ReadBytes trims its result to that count.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_Read")]
        private static unsafe extern FT_STATUS FT_Read(void* HCom,
                                                        byte[] Data,
                                                        UInt32 BytesToRead,
                                                        ref UInt32 BytesRead);

        /// <summary>
        /// BytesWritten reports how many bytes were accepted; WriteBytes treats anything short of
        /// the full length as failure.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_Write")]
        private static unsafe extern FT_STATUS FT_Write(void* HCom,
                                                        byte[] Data,
                                                        UInt32 BytesToWrite,
                                                        ref UInt32 BytesWritten);

        /// <summary>
        /// The four line-control calls are used only by the DtrEnable and RtsEnable setters, which
        /// turn a status other than FT_OK into an exception.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetDtr")]
        private static unsafe extern FT_STATUS FT_SetDtr(void* HCom);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_ClrDtr")]
        private static unsafe extern FT_STATUS FT_ClrDtr(void* HCom);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetRts")]
        private static unsafe extern FT_STATUS FT_SetRts(void* HCom);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_ClrRts")]
        private static unsafe extern FT_STATUS FT_ClrRts(void* HCom);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_Purge")]
        private static unsafe extern FT_STATUS FT_Purge(void* HCom, UInt32 Flags);

        /// <summary>
        /// Used by OpenPort with the stored mBaudRate and by the BaudRate setter when the port is
        /// already open.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetBaudRate")]
        private static unsafe extern FT_STATUS FT_SetBaudRate(void* HCom, UInt32 BaudRate);

        /// <summary>
        /// OpenPort passes 8, 0 and 0, which in the native API's codes mean 8 data bits, one stop
        /// bit and no parity.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetDataCharacteristics")]
        private static unsafe extern FT_STATUS FT_SetDataCharacteristics(void* HCom,
                                                                        byte WordLength,
                                                                        byte StopBits,
                                                                        byte Parity);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetFlowControl")]
        private static unsafe extern FT_STATUS FT_SetFlowControl(void* HCom,
                                                                ushort usFlowControl,
                                                                byte uXon,
                                                                byte uXoff);

        /// <summary>
        /// OpenPort sets 10 for reads and 50 for writes, in milliseconds, which bounds how long
        /// FT_Read and FT_Write block while mFtdiLibLock is held.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetTimeouts")]
        private static unsafe extern FT_STATUS FT_SetTimeouts(void* HCom,
                                                                UInt32 ReadTimeOut,
                                                                UInt32 WriteTimeOut);

        /// <summary>
        /// Writes the number of bytes waiting in the receive queue into BytesToReceive;
        /// BytesAvailable returns it.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_GetQueueStatus")]
        private static unsafe extern FT_STATUS FT_GetQueueStatus(void* HCom, ref UInt32 BytesToReceive);

        #endregion

        #region Constructor and Destructor and Event Handlers

        /// <summary>
        /// Constructor
        /// </summary>
        public unsafe UsbComPort_LinuxArmv8()
        {
            // IsOpen stays false until OpenPort gets a handle from FT_Open.
            mFtdiHandle = null;
        }

        /// <summary>
        /// Destructor, cleans up everything - openned serial port and the thread that reads from it
        /// </summary>
        ~UsbComPort_LinuxArmv8()
        {
            // Runs on the finalizer thread when the object is collected without an explicit
            // ClosePort, so an open native handle is still released; ClosePort swallows its own
            // exceptions.
            ClosePort();
        }

        #endregion

        #region Port Operation

        /// <summary>
        /// Never throws, since every step sits inside an empty catch, and returns without waiting
        /// for a background opening thread to finish.
        /// </summary>
        public unsafe void ClosePort()
        {
            // Set first so an opening thread that has not yet started its work returns without
            // opening, and IsOpening turns false at once; only OpenPort and OpenPortStart clear it
            // again.
            mPortClosing = true;

            // kill the threads we've spawned
            if (mOpeningThread != null)
            {
                // Only flags the thread; if it is still inside OpenPort it closes the port itself
                // afterwards, provided it is still the current mOpeningThread.
                mOpeningThread.Dispose();
            }

            try
            {
                if (IsOpen)
                {
                    try
                    {
                        // Drives both lines through their setters before the handle goes away;
                        // their exceptions, including InvalidOperationException when another
                        // thread closed the port in between, are swallowed so the close continues.
                        DtrEnable = false;
                        RtsEnable = false;
                    }
                    catch
                    { }

                    // Waits for any in-flight native call on another thread; IsOpen is tested
                    // again inside because another thread may have closed the port between the
                    // outer check and acquiring the lock.
                    lock (mFtdiLibLock)
                    {
                        try
                        {
                            if (IsOpen)
                            {
                                FT_Close(mFtdiHandle);
                            }
                        }
                        catch
                        { }

                        // Nulled even if FT_Close threw, so IsOpen reports closed from here on.
                        mFtdiHandle = null;
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Runs the whole open sequence under mFtdiLibLock and never throws; success shows only as
        /// IsOpen becoming true.
        /// </summary>
        public unsafe void OpenPort()
        {
            // Clears an earlier close request, so IsOpening reads true until the final line resets
            // mPortOpening.
            mPortOpening = true;
            mPortClosing = false;

            UInt32 deviceIndex = 0;
            UInt32 numDevs;

            // numDevs is a stack local, so its address stays fixed and can go to the pointer
            // overload of FT_ListDevices without pinning.
            void* ptrNumDevs = &numDevs;

            try
            {
                // Holding the lock for the whole sequence, including the 500 ms sleep, makes
                // reads, writes, BytesAvailable and line changes from other threads wait; the
                // nested locks in DtrEnable, RtsEnable and ClosePort succeed because this thread
                // already owns the monitor.
                lock (mFtdiLibLock)
                {
                    try
                    {
                        // init the device
                        UInt32 vid = 0x0403;
                        // Each of the six product ids is registered with vid in turn; a failed
                        // registration only nulls mFtdiHandle and the loop goes on to the next id.
                        UInt32[] pids = new UInt32[] { 0xB0C0, 0xB0C1, 0xB0C2, 0xB0C3, 0xB0C4, 0xB0C5 };
                        for (int index = 0; index < pids.Length; index++)
                        {
                            if ((FT_SetVIDPID(vid, pids[index]) != FT_STATUS.FT_OK))
                            {
                                mFtdiHandle = null;
                            }
                        }

                        // With zero or one device the scan is skipped and deviceIndex stays 0;
                        // with two or more, the first index whose description starts with compDesc
                        // is chosen, else 0 is kept. Example: numDevs 3 and a match at index 2
                        // give deviceIndex 2.
                        if ((FT_ListDevices(ptrNumDevs, null, FT_LIST_NUMBER_ONLY) == FT_STATUS.FT_OK) && (numDevs > 1))
                        {
                            // Reused for every index; each successful query overwrites it with
                            // that device's description.
                            byte[] descBuff = new byte[64];
                            // "USB RFID "
                            byte[] compDesc = new[] { (byte)0x55, (byte)0x53, (byte)0x42, (byte)0x20, (byte)0x52, (byte)0x46, (byte)0x49, (byte)0x44, (byte)0x20 };

                            for (UInt32 iDev = 0; iDev < numDevs; iDev++)
                            {
                                if (FT_ListDevices(iDev, descBuff, FT_LIST_BY_INDEX | FT_OPEN_BY_DESCRIPTION) == FT_STATUS.FT_OK)
                                {
                                    // Only compDesc.Length bytes from the start of each array are
                                    // compared, so a description that merely begins with those
                                    // bytes matches.
                                    if (Compare.CompareByteArrays(compDesc, 0, descBuff, 0, compDesc.Length) == true)
                                    {
                                        deviceIndex = iDev;
                                        break;
                                    }
                                }
                            }
                        }

                        void* pFtdiHandle;
                        // The native call writes into the local pFtdiHandle, which reaches
                        // mFtdiHandle only on FT_OK; a failed open leaves IsOpen false and skips
                        // configuration.
                        if (FT_Open(deviceIndex, &pFtdiHandle) != FT_STATUS.FT_OK)
                        {
                            mFtdiHandle = null;
                        }
                        else
                        {
                            mFtdiHandle = pFtdiHandle;
                        }

                        // Each failed status check below calls ClosePort, which nulls mFtdiHandle,
                        // so a partly configured device is not reported as open.
                        if (mFtdiHandle != null)
                        {
                            // now set the parameters on the initialized device such as the baud rate, etc.
                            if ((FT_SetBaudRate(mFtdiHandle, (UInt32)mBaudRate) == FT_STATUS.FT_OK) && (FT_SetDataCharacteristics(mFtdiHandle, 0x08, 0x00, 0x00) == FT_STATUS.FT_OK))
                            {
                                // The short read timeout makes FT_Read return whatever arrived
                                // within 10 ms instead of waiting for the full count.
                                if (FT_SetTimeouts(mFtdiHandle, 10, 50) == FT_STATUS.FT_OK)
                                {
                                    try
                                    {
                                        // A failure from either setter is caught below and closes
                                        // the port again.
                                        DtrEnable = true;
                                        RtsEnable = true;

                                        // The lock is still held here, so no other thread can
                                        // reach the device during this 500 ms pause.
                                        Thread.Sleep(500);
                                    }
                                    catch
                                    {
                                        ClosePort();
                                    }
                                }
                                else
                                {
                                    ClosePort();
                                }
                            }
                            else
                            {
                                ClosePort();
                            }
                        }
                    }
                    catch
                    {
                        /* ignore this exception */
                    }
                }
            }
            catch
            { }

            // Reached on every path, so IsOpening turns false when the attempt ends, successful or
            // not.
            mPortOpening = false;
        }

        /// <summary>
        /// Runs the blocking OpenPort on the thread pool; since OpenPort swallows its exceptions
        /// the task always completes normally, and callers check IsOpen. It neither sets
        /// mOpeningThread nor raises OpenPortThreadFinished.
        /// </summary>
        public async Task OpenPortAsync()
        {
            await Task.Run
            (
                () => OpenPort()
            );
        }

        /// <summary>
        /// Returns at once; the flags are set here so IsOpening is already true before the new
        /// thread runs.
        /// </summary>
        public void OpenPortStart()
        {
            mPortOpening = true;
            mPortClosing = false;

            if (mOpeningThread != null)
            {
                // The previous thread is flagged, not stopped; it finishes its OpenPort and, no
                // longer being the current mOpeningThread, leaves the port as it is.
                mOpeningThread.Dispose();
            }

            // Constructing the helper starts its thread immediately; storing it here makes it the
            // only thread allowed to close the port when disposed.
            mOpeningThread = new ThreadClass_OpenPort(this);
        }

        /// <summary>
        /// Owns one background open attempt: the constructor starts the thread, Dispose only sets a
        /// flag that is read after OpenPort returns, and the thread then raises the parent's
        /// OpenPortThreadFinished.
        /// </summary>
        private class ThreadClass_OpenPort
        {
            /// <summary>
            /// Volatile because Dispose writes it from another thread while the worker reads it
            /// after OpenPort.
            /// </summary>
            private volatile bool mOP_Dispose;

            private readonly UsbComPort_LinuxArmv8 mOP_Parent;
            private readonly Thread mOP_ThreadObject;

            public ThreadClass_OpenPort(UsbComPort_LinuxArmv8 _parentInstance)
            {
                mOP_Dispose = false;

                mOP_Parent = _parentInstance;

                mOP_ThreadObject = new Thread(() => ThreadFunction_OpenPort())
                {
                    Priority = ThreadPriority.Normal,
                    Name = "OpenPort Thread"
                };
                mOP_ThreadObject.Start();
            }

            /// <summary>
            /// Does not interrupt the thread; it asks it to close the port once its current
            /// OpenPort has completed.
            /// </summary>
            public void Dispose()
            {
                mOP_Dispose = true;
            }

            private void ThreadFunction_OpenPort()
            {
                // A close requested before this thread ran cancels the attempt; this early return
                // also skips OpenPortThreadFinished.
                if (mOP_Parent.mPortClosing)
                {
                    return;
                }

                try
                {
                    mOP_Parent.OpenPort();

                    if (mOP_Dispose && mOP_Parent.mOpeningThread == this) // unless a newer opening thread has replaced this one: the port is then its own
                    {
                        mOP_Parent.ClosePort();
                    }
                }
                catch { }

                // Raised on the worker thread after every attempt that got past the early return,
                // successful or not, so handlers check IsOpen.
                mOP_Parent.OpenPortThreadFinished?.Invoke(mOP_Parent, new EventArgs());
            }
        }

        public event EventHandler OpenPortThreadFinished;

        #endregion

        #region Usb Port State Info

        /// <summary>
        /// OpenPort sets the handle only on a successful FT_Open, and ClosePort clears it under the
        /// lock.
        /// </summary>
        public unsafe bool IsOpen { get { return (mFtdiHandle != null); } }
        public bool IsOpening { get { return ((mPortClosing == false) && mPortOpening); } }
        /// <summary>
        /// Stays true after ClosePort returns, until the next OpenPort or OpenPortStart.
        /// </summary>
        public bool IsClosing { get { return mPortClosing; } }

        /// <summary>
        /// The getter always throws; the setter throws InvalidOperationException on a closed port
        /// and Exception when the native call fails, and ClosePort and OpenPort catch both.
        /// </summary>
        public unsafe bool DtrEnable
        {
            get
            {
                throw new InvalidOperationException("Cannot get DTR status for USB port");
            }
            set
            {
                // This unlocked check gives a quick error for a closed port; the repeat inside
                // each lock covers a close on another thread in between, in which case the setter
                // returns silently.
                if (IsOpen)
                {
                    if (value == false)
                    {
                        lock (mFtdiLibLock)
                        {
                            if (IsOpen)
                            {
                                if (FT_SetDtr(mFtdiHandle) != FT_STATUS.FT_OK)
                                {
                                    throw new Exception("Error setting DTR");
                                }
                            }
                        }
                    }
                    else
                    {
                        lock (mFtdiLibLock)
                        {
                            if (IsOpen)
                            {
                                if (FT_ClrDtr(mFtdiHandle) != FT_STATUS.FT_OK)
                                {
                                    throw new Exception("Error clearing DTR");
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException("USB Port not initialized!");
                }
            }
        }

        /// <summary>
        /// Same contract as DtrEnable: the getter always throws, and the setter throws on a closed
        /// port or a failed native call.
        /// </summary>
        public unsafe bool RtsEnable
        {
            get
            {
                throw new InvalidOperationException("Cannot get RTS status for USB port");
            }
            set
            {
                if (IsOpen)
                {
                    if (value == false)
                    {
                        lock (mFtdiLibLock)
                        {
                            if (IsOpen)
                            {
                                if (FT_SetRts(mFtdiHandle) != FT_STATUS.FT_OK)
                                {
                                    throw new Exception("Error setting RTS");
                                }
                            }
                        }
                    }
                    else
                    {
                        lock (mFtdiLibLock)
                        {
                            if (IsOpen)
                            {
                                if (FT_ClrRts(mFtdiHandle) != FT_STATUS.FT_OK)
                                {
                                    throw new Exception("Error clearing RTS");
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException("USB Port not initialized!");
                }
            }
        }

        #endregion

        #region Serial Port Property Settings

        /// <summary>
        /// The value is stored in mBaudRate even when the port is closed or the native call fails,
        /// so OpenPort applies it next time. Example: setting 115200 while closed changes nothing
        /// until OpenPort passes 115200 to FT_SetBaudRate.
        /// </summary>
        public unsafe int BaudRate
        {
            set
            {
                try
                {
                    lock (mFtdiLibLock)
                    {
                        try
                        {
                            if (IsOpen)
                            {
                                FT_SetBaudRate(mFtdiHandle, (UInt32)value);
                            }
                        }
                        catch
                        { }
                    }
                }
                catch
                { }

                mBaudRate = value;
            }
        }

        /// <summary>
        /// Returns the receive-queue length, or -1 when the port is closed, the query fails or the
        /// native call throws, so -1 means unknown, not a count.
        /// </summary>
        public unsafe int BytesAvailable
        {
            get
            {
                try
                {
                    UInt32 bytesAvailable = 0;

                    lock (mFtdiLibLock)
                    {
                        try
                        {
                            if (IsOpen)
                            {
                                if (FT_GetQueueStatus(mFtdiHandle, ref bytesAvailable) == FT_STATUS.FT_OK)
                                {
                                    return (int)bytesAvailable;
                                }
                            }
                        }
                        catch
                        { }
                    }
                }
                catch
                { }

                return -1;
            }
        }

        #endregion

        #region USB Port Read/Write
        //-----------------------------------------------------------------------------

        /// <summary>
        /// Reads the requested number of bytes from the COM port's read buffer
        /// byteCountToRead - the number of bytes to read from the COM port
        /// </summary>
        public unsafe byte[] ReadBytes(int _byteCountToRead)
        {
            // Zero or negative counts, including -1 from BytesAvailable, skip the native call and
            // return an empty array.
            if (_byteCountToRead > 0)
            {
                try
                {
                    byte[] buffer = new byte[_byteCountToRead];
                    UInt32 bytesRead = 0;

                    lock (mFtdiLibLock)
                    {
                        try
                        {
                            // Example: asking for 8 bytes when only 3 arrive within the read
                            // timeout gives bytesRead 3, and the next branch copies those 3 into a
                            // 3-byte array.
                            if (FT_Read(mFtdiHandle, buffer, (uint)_byteCountToRead, ref bytesRead) == FT_STATUS.FT_OK)
                            {
                                if (bytesRead == buffer.Length)
                                {
                                    return buffer;
                                }
                                else if (bytesRead < buffer.Length)
                                {
                                    byte[] retVal = new byte[(int)bytesRead];
                                    Array.Copy(buffer, retVal, retVal.Length);

                                    return retVal;
                                }
                            }
                        }
                        catch
                        { }
                    }
                }
                catch
                { }
            }

            // A non-OK status or caught exception ends here, so callers get an empty array, never
            // null.
            return new byte[0];
        }

        /// <summary>
        /// Bytes that arrive between the queue query and the read stay queued for the next call.
        /// </summary>
        public byte[] ReadBytesAvailable()
        {
            return ReadBytes(this.BytesAvailable);
        }
        //-----------------------------------------------------------------------------

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Writes the provided buffer pointer to the COM port output
        /// _toWrite - the buffer that contains the bytes to write to the comm port
        /// </summary>
        public unsafe bool WriteBytes(byte[] _toWrite)
        {
            // Null or empty input returns false without touching the device.
            if ((_toWrite != null) && (_toWrite.Length > 0))
            {
                try
                {
                    UInt32 bytesWritten = 0;

                    lock (mFtdiLibLock)
                    {
                        try
                        {
                            // Both FT_OK and a full count are required; example: 10 bytes with 7
                            // written returns false, and the count reached is not reported.
                            if ((FT_Write(mFtdiHandle, _toWrite, (uint)_toWrite.Length, ref bytesWritten) == FT_STATUS.FT_OK) && (_toWrite.Length == bytesWritten))
                            {
                                return true;
                            }
                        }
                        catch
                        { }
                    }
                }
                catch
                { }
            }

            return false;
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Serializes every native call on this instance across caller threads, the opening thread
        /// and the finalizer.
        /// </summary>
        private readonly Object mFtdiLibLock = new Object();
        private unsafe void* mFtdiHandle = null;

        /// <summary>
        /// Used by OpenPort's FT_SetBaudRate; the BaudRate setter overwrites it.
        /// </summary>
        private int mBaudRate = 57600;

        /// <summary>
        /// Volatile because OpenPort, OpenPortStart and ClosePort write them on one thread while
        /// IsOpening and IsClosing read them on another.
        /// </summary>
        private volatile bool mPortOpening;
        private volatile bool mPortClosing;

        /// <summary>
        /// The latest background attempt, compared by reference in ThreadFunction_OpenPort to
        /// decide whether a disposed thread may close the port.
        /// </summary>
        private ThreadClass_OpenPort mOpeningThread;
        #endregion

        #region Types

        /// <summary>
        /// Return codes of the native functions; only FT_OK is tested, and any other value counts
        /// as failure.
        /// </summary>
        private enum FT_STATUS : int
        {
            FT_OK = 0,
            FT_INVALID_HANDLE = 1,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3,
            FT_IO_ERROR = 4,
            FT_INSUFFICIENT_RESOURCES = 5,
            FT_INVALID_PARAMETER = 6,
            FT_INVALID_BAUD_RATE = 7,
            FT_DEVICE_NOT_OPENED_FOR_ERASE = 8,
            FT_DEVICE_NOT_OPENED_FOR_WRITE = 9,
            FT_FAILED_TO_WRITE_DEVICE = 10,
            FT_EEPROM_READ_FAILED = 11,
            FT_EEPROM_WRITE_FAILED = 12,
            FT_EEPROM_ERASE_FAILED = 13,
            FT_EEPROM_NOT_PRESENT = 14,
            FT_EEPROM_NOT_PROGRAMMED = 15,
            FT_INVALID_ARGS = 16,
            FT_OTHER_ERROR = 17
        }

        #endregion
    }
}
