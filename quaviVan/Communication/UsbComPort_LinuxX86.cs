/*
 * Controls an FTDI USB serial device through the native D2XX library libftd2xx_linuxX86.so, behind
 * IComPort. Opening passes a vendor ID and six product IDs to the library and selects a device by
 * description when several are connected. It then opens the device and applies baud rate, 8 data
 * bits with 1 stop bit and no parity, timeouts and a DTR/RTS toggle. mFtdiLibLock guards every
 * native call on the handle, and a non-null mFtdiHandle alone means the port is open. OpenPort
 * runs inline, OpenPortAsync on the thread pool and OpenPortStart on a dedicated thread that
 * reports through OpenPortThreadFinished; ClosePort uses volatile flags to cancel that thread's
 * result.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using quaviVan.Interfaces;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Communication
{
    internal class UsbComPort_LinuxX86 : IComPort
    {
        #region Native (UN)MANAGED Functions
        /// <summary>
        /// All imports below bind to this shared object, which is loaded on the first native call;
        /// a load failure surfaces as an exception that most callers here catch and discard.
        /// </summary>
        private const string FTDI_SO_NAME = @"libftd2xx_linuxX86.so";

        /// <summary>
        /// FT_ListDevices flags: NUMBER_ONLY asks for the device count, while LIST_BY_INDEX
        /// together with FT_OPEN_BY_DESCRIPTION asks for the description of the device at a given
        /// index.
        /// </summary>
        private const uint FT_LIST_NUMBER_ONLY = 0x80000000;
        private const uint FT_LIST_BY_INDEX = 0x40000000;
        private const uint FT_LIST_ALL = 0x20000000;

        private const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        private const uint FT_OPEN_BY_DESCRIPTION = 2;

        /// <summary>
        /// Count-only overload: pvArg1 points at the uint that receives the number of connected
        /// devices.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_ListDevices")]
        private static extern unsafe FT_STATUS FT_ListDevices(
            void* pvArg1,
            void* pvArg2,
            uint dwFlags);

        /// <summary>
        /// Per-index overload: pvArg1 carries the index by value, and pvArg2 receives the device's
        /// description.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_ListDevices")]
        private static extern FT_STATUS FT_ListDevices(
            uint pvArg1,
            byte[] pvArg2,
            uint dwFlags);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetVIDPID")]
        private static extern FT_STATUS FT_SetVIDPID(
            uint vid,
            uint pid);

        /// <summary>
        /// The library stores the opened handle through m_HCom when it succeeds.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_Open")]
        private static extern unsafe FT_STATUS FT_Open(uint DeviceNr, void* m_HCom);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_Close")]
        private static extern unsafe FT_STATUS FT_Close(void* HCom);

        /// <summary>
        /// BytesRead can come back smaller than BytesToRead when fewer bytes arrive.
        /// </summary>
        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_Read")]
        private static extern unsafe FT_STATUS FT_Read(void* HCom, byte[] Data, uint BytesToRead, ref uint BytesRead);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_Write")]
        private static extern unsafe FT_STATUS FT_Write(void* HCom, byte[] Data, uint BytesToWrite, ref uint BytesWritten);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetDtr")]
        private static extern unsafe FT_STATUS FT_SetDtr(void* HCom);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_ClrDtr")]
        private static extern unsafe FT_STATUS FT_ClrDtr(void* HCom);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetRts")]
        private static extern unsafe FT_STATUS FT_SetRts(void* HCom);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_ClrRts")]
        private static extern unsafe FT_STATUS FT_ClrRts(void* HCom);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_Purge")]
        private static extern unsafe FT_STATUS FT_Purge(void* HCom, uint Flags);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetBaudRate")]
        private static extern unsafe FT_STATUS FT_SetBaudRate(void* HCom, uint BaudRate);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetDataCharacteristics")]
        private static extern unsafe FT_STATUS FT_SetDataCharacteristics(void* HCom, byte WordLength, byte StopBits, byte Parity);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetFlowControl")]
        private static extern unsafe FT_STATUS FT_SetFlowControl(void* HCom, ushort usFlowControl, byte uXon, byte uXoff);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_SetTimeouts")]
        private static extern unsafe FT_STATUS FT_SetTimeouts(void* HCom, uint ReadTimeOut, uint WriteTimeOut);

        [DllImport(FTDI_SO_NAME, EntryPoint = "FT_GetQueueStatus")]
        private static extern unsafe FT_STATUS FT_GetQueueStatus(void* HCom, ref uint BytesToReceive);

        /// <summary>
        /// Values climb by one from 0 (FT_OK) to 17 (FT_OTHER_ERROR), so reordering members would
        /// break the match with native return codes; only FT_OK is tested in this class.
        /// </summary>
        enum FT_STATUS : int
        {
            FT_OK = 0,
            FT_INVALID_HANDLE = (FT_OK + 1),
            FT_DEVICE_NOT_FOUND = (FT_INVALID_HANDLE + 1),
            FT_DEVICE_NOT_OPENED = (FT_DEVICE_NOT_FOUND + 1),
            FT_IO_ERROR = (FT_DEVICE_NOT_OPENED + 1),
            FT_INSUFFICIENT_RESOURCES = (FT_IO_ERROR + 1),
            FT_INVALID_PARAMETER = (FT_INSUFFICIENT_RESOURCES + 1),
            FT_INVALID_BAUD_RATE = (FT_INVALID_PARAMETER + 1),

            FT_DEVICE_NOT_OPENED_FOR_ERASE = (FT_INVALID_BAUD_RATE + 1),
            FT_DEVICE_NOT_OPENED_FOR_WRITE = (FT_DEVICE_NOT_OPENED_FOR_ERASE + 1),
            FT_FAILED_TO_WRITE_DEVICE = (FT_DEVICE_NOT_OPENED_FOR_WRITE + 1),
            FT_EEPROM_READ_FAILED = (FT_FAILED_TO_WRITE_DEVICE + 1),
            FT_EEPROM_WRITE_FAILED = (FT_EEPROM_READ_FAILED + 1),
            FT_EEPROM_ERASE_FAILED = (FT_EEPROM_WRITE_FAILED + 1),
            FT_EEPROM_NOT_PRESENT = (FT_EEPROM_ERASE_FAILED + 1),
            FT_EEPROM_NOT_PROGRAMMED = (FT_EEPROM_NOT_PRESENT + 1),
            FT_INVALID_ARGS = (FT_EEPROM_NOT_PROGRAMMED + 1),
            FT_OTHER_ERROR = (FT_INVALID_ARGS + 1),
        };

        #endregion (UN)MANAGED Functions

        /// <summary>
        /// Guards native calls on the handle; because Monitor locks are re-entrant, OpenPort can
        /// call ClosePort and the line setters while holding it.
        /// </summary>
        private readonly object mFtdiLibLock = new object();
        private unsafe void* mFtdiHandle = null;
        /// <summary>
        /// The BaudRate setter writes this even while closed, and OpenPort applies it to the
        /// device.
        /// </summary>
        private int mBaudRate = 0x00E100;    // Default: 57600 baud

        /// <summary>
        /// Raised from OpenPortStart's worker thread when its attempt ends, on success or failure,
        /// so subscribers must test IsOpen.
        /// </summary>
        public event EventHandler OpenPortThreadFinished;

        /// <summary>
        /// Volatile because it is written by the opening code and read by other threads through
        /// IsOpening.
        /// </summary>
        private volatile bool mPortOpening;
        private volatile bool mPortClosing;

        private ThreadClass_OpenPort mOpeningThread;

        public unsafe bool IsOpen => !(mFtdiHandle == null);

        /// <summary>
        /// Once ClosePort has run, this reads false even if an OpenPort call is still running.
        /// </summary>
        public bool IsOpening => !mPortClosing && mPortOpening;

        public bool IsClosing => mPortClosing;

        /// <summary>
        /// Reading always throws. Writing throws InvalidOperationException while closed and checks
        /// IsOpen again under the lock in case another thread closed the handle in between; a
        /// native failure raises a plain Exception.
        /// </summary>
        public unsafe bool DtrEnable
        {
            get { throw new InvalidOperationException("Cannot get DTR status for USB port"); }
            set
            {
                if (IsOpen)
                {
                    if (!value)
                    {
                        lock (mFtdiLibLock)
                        {
                            if (IsOpen && FT_SetDtr(mFtdiHandle) != FT_STATUS.FT_OK) { throw new Exception("Error setting DTR"); }
                        }
                    }
                    else
                    {
                        lock (mFtdiLibLock)
                        {
                            if (IsOpen && FT_ClrDtr(mFtdiHandle) != FT_STATUS.FT_OK) { throw new Exception("Error clearing DTR"); }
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
        /// Works like DtrEnable for RTS: the getter always throws, and the setter requires an open
        /// port and re-checks it inside the lock.
        /// </summary>
        public unsafe bool RtsEnable
        {
            get { throw new InvalidOperationException("Cannot get RTS status for USB port"); }
            set
            {
                if (IsOpen)
                {
                    if (!value)
                    {
                        lock (mFtdiLibLock)
                        {
                            if (IsOpen && FT_SetRts(mFtdiHandle) != FT_STATUS.FT_OK) { throw new Exception("Error setting RTS"); }
                        }
                    }
                    else
                    {
                        lock (mFtdiLibLock)
                        {
                            if (IsOpen && FT_ClrRts(mFtdiHandle) != FT_STATUS.FT_OK) { throw new Exception("Error clearing RTS"); }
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
        /// Write-only: an open device gets the new rate at once, with the native status ignored,
        /// and the value is always kept for the next OpenPort; a rate set while closed only takes
        /// effect there.
        /// </summary>
        public unsafe int BaudRate
        {
            set
            {
                try
                {
                    lock (mFtdiLibLock)
                    {
                        try { if (IsOpen) { FT_SetBaudRate(mFtdiHandle, (uint)value); } } catch { }
                    }
                }
                catch { }

                mBaudRate = value;
            }
        }

        /// <summary>
        /// Bytes in the driver's receive queue, or -1 when closed, on a failed query or on an
        /// exception; ReadBytesAvailable hands this to ReadBytes, which returns an empty array for
        /// -1 or 0.
        /// </summary>
        public unsafe int BytesAvailable
        {
            get
            {
                try
                {
                    uint bytesAvail = 0;

                    lock (mFtdiLibLock)
                    {
                        try { if (IsOpen && FT_GetQueueStatus(mFtdiHandle, ref bytesAvail) == FT_STATUS.FT_OK) { return (int)bytesAvail; } } catch { }
                    }
                }
                catch { }

                return -1;
            }
        }


        public unsafe UsbComPort_LinuxX86()
        {
            mFtdiHandle = null;
        }
        /// <summary>
        /// Frees the native handle if the object is collected while the port is still open.
        /// </summary>
        ~UsbComPort_LinuxX86()
        {
            ClosePort();
        }

        /// <summary>
        /// Safe to call repeatedly, because with no handle it only raises the closing flag and
        /// flags the opening thread. The handle ends up null even if FT_Close fails or throws. If
        /// OpenPort on another thread still holds the lock without a stored handle, nothing is
        /// closed here. The opening thread then closes the port when it sees its dispose flag.
        /// </summary>
        public unsafe void ClosePort()
        {
            mPortClosing = true;    // Cancel any running OpenPort() task
            if (mOpeningThread != null) { mOpeningThread.Dispose(); }    // Terminate OpenPortStart() thread

            try
            {
                if (IsOpen)
                {
                    // Errors from the line setters are discarded so they cannot block the handle's
                    // release.
                    try { DtrEnable = false; RtsEnable = false; } catch { }

                    lock (mFtdiLibLock)
                    {
                        try { if (IsOpen) { FT_Close(mFtdiHandle); } } catch { }
                        mFtdiHandle = null;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Blocking call. On success it holds mFtdiLibLock for at least the 500 ms line toggle, so
        /// other threads' reads, writes and queue queries wait. Any failure leaves the handle null
        /// without throwing, so success is read from IsOpen.
        /// </summary>
        public unsafe void OpenPort()
        {
            mPortOpening = true;
            mPortClosing = false;   // ClosePort() resets to true

            uint deviceIndex = 0;
            uint numDevs;
            // numDevs lives on the stack, so this address needs no pinning during the native call.
            void* ptrNumDevs = &numDevs;

            try
            {
                lock (mFtdiLibLock)
                {
                    try
                    {
                        // Set VID:PID for FTDI devices
                        uint vid = 0x0403;
                        // Each of the six product IDs is handed to FT_SetVIDPID before
                        // enumeration.
                        uint[] pids = { 0xB0C0, 0xB0C1, 0xB0C2,
                                                0xB0C3, 0xB0C4, 0xB0C5 };
                        for (int i = 0; i < pids.Length; i++)
                        {
                            if (FT_SetVIDPID(vid, pids[i]) != FT_STATUS.FT_OK) { mFtdiHandle = null; }
                        }

                        // Get number of devices
                        if (FT_ListDevices(ptrNumDevs, null, FT_LIST_NUMBER_ONLY) == FT_STATUS.FT_OK)
                        {
                            // With zero or one device, deviceIndex stays 0, so a lone device is
                            // opened without a description check, and FT_Open fails when no device
                            // is present.
                            if (numDevs > 1)  // Only look for specific sydaRelReaderX device if multiple devices are connected
                            {
                                const int buffLen = 64; // Arbitrary, more than enough for description
                                byte[] buffer = new byte[buffLen];
                                // The comparison starts at offset 0 in both arrays and covers
                                // target.Length bytes, so a description must start with these nine
                                // ASCII bytes, including the trailing space. Example: with four
                                // devices, only index 1 matching, deviceIndex becomes 1; with no
                                // match, index 0 is used.
                                byte[] target = (new ASCIIEncoding()).GetBytes("USB RFID ");

                                for (uint i = 0; i < numDevs; i++)
                                {
                                    // The buffer is reused for every index; a shorter description
                                    // still differs from the target within the compared bytes, so
                                    // leftovers from earlier indices cannot cause a false match.
                                    if (FT_ListDevices(i, buffer, FT_LIST_BY_INDEX | FT_OPEN_BY_DESCRIPTION) == FT_STATUS.FT_OK)
                                    {
                                        if (Compare.CompareByteArrays(target, 0, buffer, 0, target.Length))
                                        {
                                            deviceIndex = i;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Open port with device index (first = 0)
                        void* pFtdiHandle;
                        // A failed FT_Open leaves the handle null and every following step is
                        // skipped. When a setup step fails, ClosePort runs inside the held lock,
                        // which the re-entrant lock permits. It nulls the handle so later steps do
                        // nothing.
                        if (FT_Open(deviceIndex, &pFtdiHandle) == FT_STATUS.FT_OK) { mFtdiHandle = pFtdiHandle; } else { mFtdiHandle = null; }

                        // Set Baudrate
                        if (mFtdiHandle != null && FT_SetBaudRate(mFtdiHandle, (uint)mBaudRate) != FT_STATUS.FT_OK) { ClosePort(); }

                        // Set Data Config
                        if (mFtdiHandle != null && FT_SetDataCharacteristics(mFtdiHandle, 8, 0, 0) != FT_STATUS.FT_OK) { ClosePort(); }

                        // Set Timeouts
                        if (mFtdiHandle != null && FT_SetTimeouts(mFtdiHandle, 10, 50) != FT_STATUS.FT_OK) { ClosePort(); }

                        // FTDI device reset
                        if (mFtdiHandle != null)
                        {
                            // The lines are set and held for 500 ms before the port is treated as
                            // ready; an exception from either setter closes the port again.
                            try
                            {
                                DtrEnable = true;
                                RtsEnable = true;

                                // The lock stays held during this sleep, so other threads' native
                                // calls wait out the half second.
                                Thread.Sleep(500);
                            }
                            catch { ClosePort(); }
                        }
                    }
                    catch { }
                }
            }
            catch { }

            // Reset on every path so that IsOpening reports only an attempt that is still running.
            mPortOpening = false;
        }

        /// <summary>
        /// Runs OpenPort on the thread pool without setting mOpeningThread or raising
        /// OpenPortThreadFinished. A ClosePort that runs before the handle exists therefore cannot
        /// make this attempt close the port.
        /// </summary>
        public async Task OpenPortAsync() { await Task.Run(() => OpenPort()); }

        /// <summary>
        /// Returns at once and sets the flags first, so IsOpening is already true. An earlier
        /// opening thread is only flagged: it still completes its OpenPort but, no longer being
        /// mOpeningThread, leaves the port open for the new one.
        /// </summary>
        public void OpenPortStart()
        {
            mPortOpening = true;
            mPortClosing = false;

            if (mOpeningThread != null) { mOpeningThread.Dispose(); }
            mOpeningThread = new ThreadClass_OpenPort(this);
        }

        #region OpenPort thread

        /// <summary>
        /// A single open attempt on a dedicated thread, started in the constructor; Dispose merely
        /// sets a flag that the thread reads after OpenPort returns.
        /// </summary>
        private class ThreadClass_OpenPort
        {
            private volatile bool mOP_Dispose;
            private readonly UsbComPort_LinuxX86 mOP_Parent;
            private readonly Thread mOP_ThreadObject;

            public ThreadClass_OpenPort(UsbComPort_LinuxX86 _parentInstance)
            {
                mOP_Dispose = false;

                mOP_Parent = _parentInstance;

                mOP_ThreadObject = new Thread(() => ThreadFunction_OpenPort()) { Priority = ThreadPriority.Normal, Name = @"OpenPort Thread" };
                mOP_ThreadObject.Start();
            }
            public void Dispose() { mOP_Dispose = true; }

            private void ThreadFunction_OpenPort()
            {
                // If ClosePort ran before this thread got going, the attempt is abandoned and no
                // OpenPortThreadFinished event is raised.
                if (mOP_Parent.mPortClosing) { return; }

                try
                {
                    mOP_Parent.OpenPort();

                    // The dispose flag is set by ClosePort whether another thread called it during
                    // the attempt or OpenPort called it after a failed setup step; a further
                    // ClosePort on a closed port only resets the flags.
                    if (mOP_Dispose && mOP_Parent.mOpeningThread == this) { mOP_Parent.ClosePort(); }    // unless a newer opening thread has replaced this one: the port is then its own
                }
                catch { }

                // Fires on this worker thread after success, failure or a caught exception.
                mOP_Parent.OpenPortThreadFinished?.Invoke(mOP_Parent, new EventArgs());
            }
        }

        #endregion OpenPort thread
        #region Read and Write services

        /// <summary>
        /// Gives back at most _byteCountToRead bytes, cut down to what arrived before the 10 ms
        /// read timeout from OpenPort; a request for 16 with 3 queued returns 3 bytes. A
        /// non-positive count, a failed status or an exception returns an empty array rather than
        /// null.
        /// </summary>
        public unsafe byte[] ReadBytes(int _byteCountToRead)
        {
            if (_byteCountToRead > 0)
            {
                try
                {
                    byte[] buffer = new byte[_byteCountToRead];
                    uint bytesRead = 0;

                    lock (mFtdiLibLock)
                    {
                        try
                        {
                            if (FT_Read(mFtdiHandle, buffer, (uint)_byteCountToRead, ref bytesRead) == FT_STATUS.FT_OK)
                            {
                                if (bytesRead == buffer.Length) { return buffer; }
                                else if (bytesRead < buffer.Length)
                                {
                                    byte[] bytesToReturn = new byte[(int)bytesRead];
                                    Array.Copy(buffer, bytesToReturn, bytesToReturn.Length);
                                    return bytesToReturn;
                                }
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }

            return (new byte[0]);
        }

        /// <summary>
        /// A closed port or failed query makes BytesAvailable -1, and ReadBytes answers that with
        /// an empty array.
        /// </summary>
        public byte[] ReadBytesAvailable() { return ReadBytes(BytesAvailable); }

        /// <summary>
        /// Returns true only on a successful native call that wrote the whole array. Null or empty
        /// input, a partial write such as 4 of 6 bytes, or an exception return false, with no retry
        /// of the remainder.
        /// </summary>
        public unsafe bool WriteBytes(byte[] _toWrite)
        {
            if (_toWrite != null && _toWrite.Length > 0)
            {
                try
                {
                    uint bytesWritten = 0;

                    lock (mFtdiLibLock)
                    {
                        try
                        {
                            if (FT_Write(mFtdiHandle, _toWrite, (uint)_toWrite.Length, ref bytesWritten) == FT_STATUS.FT_OK)
                            {
                                if (_toWrite.Length == bytesWritten) { return true; }
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }

            return false;
        }

        #endregion Read and Write services
    }
}
