using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using quaviVan.Interfaces;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Communication
{
    /// <summary>
    /// Internal port class for USB STR3xx readers for MacOS systems (FTDI based).
    /// </summary>
    /// <remarks>This class is using the FTDI chip library.</remarks>
    internal class UsbComPort_Mac : IComPort
    {
#region FTDI
        /// <summary>
        /// Mirrors the driver's status codes in their order. Only FT_OK (0) is ever tested: every
        /// call site casts the result and compares it with 0.
        /// </summary>
        private enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_OTHER_ERROR
        };

        /// <summary>
        /// Resolved by name on the first call of any import below. If the library cannot be loaded,
        /// that call throws and the surrounding catch blocks swallow it, so the port simply stays
        /// closed.
        /// </summary>
        private const string FTDI_DYLIB_NAME = "libftd2xx.dylib";
        // Device information flags
        // ReSharper disable InconsistentNaming
        private const uint FT_LIST_NUMBER_ONLY = 0x80000000;
        private const uint FT_LIST_BY_INDEX = 0x40000000;
        private const uint FT_LIST_ALL = 0x20000000;

        // Flags for opening the FTDI device
        private const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        private const uint FT_OPEN_BY_DESCRIPTION = 2;
        // ReSharper restore InconsistentNaming


        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_ListDevices")]
        private static extern unsafe FT_STATUS FT_ListDevices(void* pvArg1, void* pvArg2, uint dwFlags);
        /// <summary>
        /// Second binding of the same entry point for by-index queries: the index is passed by
        /// value and the description is written into a managed byte buffer.
        /// </summary>
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_ListDevices")]
        private static extern FT_STATUS FT_ListDevices(uint pvArg1, [MarshalAs(UnmanagedType.LPArray)] byte[] pvArg2, uint dwFlags);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_SetVIDPID")]
        private static extern FT_STATUS FT_SetVIDPID(uint vid, uint pid);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_Open")]
        private static extern unsafe FT_STATUS FT_Open(UInt32 DeviceNr, void* m_HCom);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_Close")]
        private static extern unsafe FT_STATUS FT_Close(void* HCom);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_Read")]
        private static extern unsafe FT_STATUS FT_Read(void* HCom, [MarshalAs(UnmanagedType.LPArray)] byte[] Data, uint BytesToRead, ref UInt32 BytesRead);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_Write")]
        private static extern unsafe FT_STATUS FT_Write(void* HCom, [MarshalAs(UnmanagedType.LPArray)] byte[] Data, uint BytesToWrite, ref UInt32 BytesWritten);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_SetDtr")]
        private static extern unsafe FT_STATUS FT_SetDtr(void* HCom);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_ClrDtr")]
        private static extern unsafe FT_STATUS FT_ClrDtr(void* HCom);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_SetRts")]
        private static extern unsafe FT_STATUS FT_SetRts(void* HCom);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_ClrRts")]
        private static extern unsafe FT_STATUS FT_ClrRts(void* HCom);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_Purge")]
        private static extern unsafe FT_STATUS FT_Purge(void* HCom, uint Flags);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_SetBaudRate")]
        private static extern unsafe FT_STATUS FT_SetBaudRate(void* HCom, uint BaudRate);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_SetDataCharacteristics")]
        private static extern unsafe FT_STATUS FT_SetDataCharacteristics(void* HCom, byte WordLength, byte StopBits, byte Parity);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_SetFlowControl")]
        private static extern unsafe FT_STATUS FT_SetFlowControl(void* HCom, ushort usFlowControl, byte uXon, byte uXoff);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_SetTimeouts")]
        private static extern unsafe FT_STATUS FT_SetTimeouts(void* HCom, UInt32 ReadTimeOut, UInt32 WriteTimeOut);
        [DllImport(FTDI_DYLIB_NAME, EntryPoint = "FT_GetQueueStatus")]
        private static extern unsafe FT_STATUS FT_GetQueueStatus(void* HCom, ref uint BytesToReceive);
#endregion


        #region Attributes
        /// <summary>
        /// Every driver call and every change of the handle goes under this lock. C# locks are
        /// reentrant, so OpenPort can call ClosePort and the DTR/RTS setters while already holding
        /// it.
        /// </summary>
        private readonly object mFtdiLibLock = new object();      // Lock object for possible threaded usage
        /// <summary>
        /// Null means closed; IsOpen tests nothing else, so this must be cleared on every close and
        /// failed open.
        /// </summary>
        private unsafe void* mFtdiHandle = null;           // C interface pointer to port (needed by FTDI driver)
        #endregion


        #region Member variables
        /// <summary>
        /// Volatile because the opening thread and callers read these flags without taking the
        /// lock.
        /// </summary>
        private volatile bool mPortOpening, mPortClosing;
        private ThreadClass_OpenPort mOpeningThread = null;
        /// <summary>
        /// Kept so that a rate set while the port is closed is applied by the next OpenPort.
        /// </summary>
        private int mBaudRate = 57600;
        #endregion


        #region Events
        /// <summary>OpenPort thread finished event.</summary>
        public event EventHandler OpenPortThreadFinished = null;
        #endregion


        #region Properties
        /// <summary>Returns whether port is open.</summary>
        /// <returns>True if port is open.</returns>
        public unsafe bool IsOpen => (mFtdiHandle != (void*)IntPtr.Zero);
        /// <summary>Returns whether port is currently opening.</summary>
        /// <returns>True if port is opening.</returns>
        public bool IsOpening => ((!mPortClosing) && (mPortOpening));
        /// <summary>Returns whether port is currently closing.</summary>
        /// <returns>True if port is closing.</returns>
        public bool IsClosing => mPortClosing;


        // Port settings
        /// <summary>Sets Data Terminal Ready state to the specified enable state.</summary>
        /// <value>New Enable state</value>
        /// <exception cref="InvalidOperationException">Port is not initialized.</exception>
        public unsafe bool DtrEnable
        {
            get => throw new InvalidOperationException("Cannot get DTR status for USB port");
            set
            {
                // Unlike the Windows class, setting the state on a closed port throws here;
                // ClosePort relies on its own catch for that case.
                if (IsOpen)
                {
                    if (value == false)
                    {
                        // IsOpen is tested again inside the lock because another thread may close
                        // the port between the outer check and the driver call.
                        lock (mFtdiLibLock)
                        {
                            if ((IsOpen) && ((int)FT_SetDtr(mFtdiHandle) != 0)) throw new Exception("Error setting DTR");
                        }
                    }
                    else
                    {
                        lock (mFtdiLibLock)
                        {
                            if ((IsOpen) && ((int)FT_ClrDtr(mFtdiHandle) != 0)) throw new Exception("Error clearing DTR");
                        }
                    }
                }
                else throw new InvalidOperationException("USB Port not initialized!");
            }
        }
        /// <summary>Sets Ready To Send state to the specified enable state.</summary>
        /// <value>New Enable state</value>
        /// <exception cref="InvalidOperationException">Port is not initialized.</exception>
        public unsafe bool RtsEnable
        {
            get => throw new InvalidOperationException("Cannot get RTS status for USB port");
            set
            {
                if (IsOpen)
                {
                    if (value == false)
                    {
                        lock (mFtdiLibLock)
                        {
                            if ((IsOpen) && ((int)FT_SetRts(mFtdiHandle) != 0)) throw new Exception("Error setting RTS");
                        }
                    }
                    else
                    {
                        lock (mFtdiLibLock)
                        {
                            if ((IsOpen) && ((int)FT_ClrRts(mFtdiHandle) != 0)) throw new Exception("Error clearing RTS");
                        }
                    }
                }
                else throw new InvalidOperationException("USB Port not initialized!");
            }
        }
        /// <summary>Sets the baud rate (bits per second) for communications.</summary>
        /// <value>New baud rate</value>
        public unsafe int BaudRate
        {
            set
            {
                // Driver errors are ignored and the value is stored in every case, so OpenPort
                // still applies it later.
                try
                {
                    lock (mFtdiLibLock)
                    {
                        try
                        {
                            if (IsOpen) FT_SetBaudRate(mFtdiHandle, (uint)value);
                        }
                        catch { }
                    }
                }
                catch { }

                mBaudRate = value;
            }
        }
        /// <summary>
        /// Get number of bytes waiting in the port's receive buffer
        /// </summary>
        /// <returns>Number of bytes waiting in buffer, -1 on error</returns>
        public unsafe int BytesAvailable
        {
            get
            {
                try
                {
                    // Result is -1 when the port is closed or the query fails. ReadBytesAvailable
                    // then passes -1 to ReadBytes and gets an empty array.
                    UInt32 queueCount = 0;
                    lock (mFtdiLibLock)
                    {
                        if ((IsOpen) && ((int)FT_GetQueueStatus(mFtdiHandle, ref queueCount) == 0))	// Check if new data are available
                            return (int)queueCount;
                    }
                } 
                catch { }
                
                return -1;
            }
        }
        #endregion



            
        #region Construction / Destruction
        /// <summary>Constructor. Sets up an unopened port with default parameters.</summary>
        public unsafe UsbComPort_Mac()
        {
            mFtdiHandle = null;
        }

        /// <summary>Destructor. Disposes the ComPort object.</summary>
        ~UsbComPort_Mac()
        {
            // Runs on the finalizer thread; ClosePort catches everything, so nothing escapes from
            // here.
            ClosePort();
        }
        #endregion



        #region Port initialization and destruction interface functions (native interface)
        /// <summary>Closes the COM port. Does nothing if port is already closed.</summary>
        public unsafe void ClosePort()
        {
            // Set first so IsOpening turns false at once and an opening thread that has not
            // started yet skips opening.
            mPortClosing = true;
            // Dispose only flags the opening thread, it does not stop it. If that thread is inside
            // OpenPort, it calls ClosePort itself once OpenPort returns.
            if (mOpeningThread != null) mOpeningThread.Dispose();

            try
            {
                if (IsOpen)
                {
                    // DTR and RTS are released before closing the port,
                    // otherwise bytes may still be received afterwards
                    try
                    {
                        DtrEnable = false;
                        RtsEnable = false;
                    }
                    catch { }

                    lock (mFtdiLibLock)
                    {
                        try { if (IsOpen) FT_Close(mFtdiHandle); }
                        catch { }
                        // Cleared even when FT_Close fails, so the port counts as closed either
                        // way.
                        mFtdiHandle = null;
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Opens the COM port. The previously set properties are applied on opening the COM port.
        /// </summary>
        public unsafe void OpenPort()
        {
            // mPortClosing is cleared so a previous ClosePort does not mask IsOpening while this
            // runs.
            mPortOpening = true;
            mPortClosing = false;

            UInt32 deviceIndex = 0;
            UInt32 numDevs = 0;
            void* ptrNumDevs = (&numDevs);

            try
            {
                lock (mFtdiLibLock)
                {
                    try
                    {
                        // New STR3xxI Vendor and Product IDs
                        {
                            // Registers the reader's vendor ID with each product ID it may report,
                            // so the driver also lists and opens devices with these IDs.
                            uint usb_VID_sydaRel = 0x0403;     // VID FTDI
                            uint[] usb_PID_sydaRel = { 0xB0C0, 0xB0C1, 0xB0C2, 0xB0C3, 0xB0C4, 0xB0C5 };  // PID sydaRel STR3xx

                            // Set VID and PID strings of the connected device
                            for (int i = 0; i < usb_PID_sydaRel.Length; i++)
                            {
                                if ((int)FT_SetVIDPID(usb_VID_sydaRel, usb_PID_sydaRel[i]) != 0) mFtdiHandle = null;
                            }
                        }

                        // With zero or one device there is no search: deviceIndex stays 0 and
                        // device 0 is opened, which fails when nothing is connected.
                        if (((int)FT_ListDevices(ptrNumDevs, null, FT_LIST_NUMBER_ONLY) == 0) && (numDevs > 1))						// Check for more than one connected FTDI device
                        {
                            byte[] desc = new byte[64];									            // Description can have max 64 chars including null terminator

                            // "USB RFID " is 9 ASCII bytes, identical under any Encoding.Default.
                            // Only these bytes are compared, so the rest of the description may
                            // differ.
                            byte[] compDesc = Encoding.Default.GetBytes("USB RFID ");	            // Description of sydaRel readers only depends on the first 9 chars
                            
                            {
                                // If no description matches, deviceIndex stays 0 and the first
                                // listed device is opened.
                                for (uint i = 0; i < numDevs; i++)												// If true, try to find reader by description
                                {
                                    if (((int)FT_ListDevices(i, desc, FT_LIST_BY_INDEX | FT_OPEN_BY_DESCRIPTION) == 0) && (Compare.CompareByteArrays(compDesc, 0, desc, 0, compDesc.Length)))
                                    {
                                        deviceIndex = i;
                                        break;
                                    }
                                }
                            }
                        }

                        // Opened into a temporary so that mFtdiHandle changes only when FT_Open
                        // succeeds.
                        void* ftHandleTemp = null;
                        if ((int)FT_Open(deviceIndex, (&ftHandleTemp)) != 0) mFtdiHandle = null;								// In case of error (e.g. no FTDI device is connected), return directly, nothing to close
                        else
                        {
                            mFtdiHandle = ftHandleTemp;
                            if (IsOpen)
                            {
                                // Each setting runs only if the previous one succeeded; any
                                // failure closes the port again. In the driver's constants, 8, 0,
                                // 0 means 8 data bits, one stop bit and no parity. Timeouts are 10
                                // ms for reads and 50 ms for writes.
                                if ((int)FT_SetBaudRate(mFtdiHandle, (uint)mBaudRate) != 0) ClosePort();
                                else if ((int)FT_SetDataCharacteristics(mFtdiHandle, 8, 0, 0) != 0) ClosePort();
                                else if ((int)FT_SetTimeouts(mFtdiHandle, 10, 50) != 0) ClosePort();
                                else
                                {
                                    try
                                    {
                                        DtrEnable = true;
                                        RtsEnable = true;
                                        // The lock is still held here, so reads, writes and
                                        // closing from other threads also wait these 500 ms.
                                        Thread.Sleep(500);
                                    } 
                                    catch { ClosePort(); }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }

            // Reached on every path, including failure; only IsOpen tells whether opening worked.
            mPortOpening = false;
        }
        /// <summary>
        /// Opens the COM port asynchronously.
        /// The previously set properties are applied on opening the COM port.
        /// </summary>
        public async Task OpenPortAsync()
        {
            // Runs OpenPort on the thread pool. The task completes without error even when opening
            // failed, because OpenPort swallows exceptions.
            await Task.Run(() => OpenPort());
        }
        /// <summary>
        /// Starts a thread to open the COM port asynchronously.
        /// The previously set properties are applied on opening the COM port.
        /// This function returns immediately.
        /// </summary>
        public void OpenPortStart()
        {
            // Set before the thread starts, so IsOpening is already true when this returns.
            mPortOpening = true;
            mPortClosing = false;
            // The older thread is only flagged. Since mOpeningThread no longer points to it, it
            // will not close the port opened by the new thread.
            if (mOpeningThread != null) mOpeningThread.Dispose();
            mOpeningThread = new ThreadClass_OpenPort(this);
        }
        #endregion



        #region Serial port operation functions (native interface)
        /// <summary>Read a specified number of bytes from the COM port.
        /// If less are received, a shorter array is returned.</summary>
        /// <param name="_byteCountToRead">Number of maximum bytes to read</param>
        /// <returns>Array of read bytes</returns>
        public unsafe byte[] ReadBytes(int _byteCountToRead)
        {
            // A zero or negative count, including -1 from BytesAvailable, returns an empty array
            // without a driver call.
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
                            // With the 10 ms read timeout set in OpenPort, this returns whatever
                            // arrived in that time, possibly fewer bytes than requested.
                            if ((int)FT_Read(mFtdiHandle, buffer, (UInt32)_byteCountToRead, ref bytesRead) == 0)
                            {
                                // A count larger than the buffer falls through to the empty
                                // result, the same as a failed read.
                                if (bytesRead == buffer.Length)
                                    return buffer;
                                else if (bytesRead < buffer.Length)
                                {
                                    byte[] retVal = new byte[bytesRead];
                                    Array.Copy(buffer, retVal, retVal.Length);
                                    return retVal;
                                }
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }

            // Never null: a failure, a closed port and zero received bytes all look the same to
            // the caller.
            return new byte[0];
        }
        /// <summary>
        /// Read all currently available bytes from the COM port.
        /// </summary>
        /// <returns>
        /// Array of bytes read.
        /// </returns>
        public byte[] ReadBytesAvailable()
        {
            // The count can grow between the two calls; bytes arriving in between stay in the
            // driver for the next read.
            return ReadBytes(BytesAvailable);
        }

        /// <summary>Sends bytes to the COM port.</summary>
        /// <param name="_toWrite">Byte array. All data are sent.</param>
        /// <returns>True if all bytes were written</returns>
        public unsafe bool WriteBytes(byte[] _toWrite)
        {
            // Null or empty input returns false without a driver call.
            if ((_toWrite != null) && (_toWrite.Length > 0))
            {
                try
                {
                    UInt32 bytesWritten = 0;
                    lock (mFtdiLibLock)
                    {
                        try
                        {
                            // A partial write also returns false, and the caller cannot learn how
                            // many bytes went out.
                            if (((int)FT_Write(mFtdiHandle, _toWrite, (uint)_toWrite.Length, ref bytesWritten) == 0)
                                    && (_toWrite.Length == bytesWritten)) return true;
                        }
                        catch { }
                    }  
                }
                catch { }
            }
            
            return false;
        }
        #endregion



        /// <summary>
        /// Class to set port parameters asynchronously by a thread (e.g. port opening in async mode)
        /// </summary>
        private class ThreadClass_OpenPort
        {
            #region Member variables
            /// <summary>
            /// Volatile because Dispose is called from other threads while the worker reads this
            /// flag.
            /// </summary>
            private volatile bool mOP_Dispose;
            private readonly UsbComPort_Mac mOP_Parent;
            private readonly Thread mOP_ThreadObject;
            #endregion


            #region Constructor / Destructor
            public ThreadClass_OpenPort(UsbComPort_Mac _parentInstance)
            {
                mOP_Dispose = false;
                mOP_Parent = _parentInstance;

                // Start separate thread to open port asynchronously:
                mOP_ThreadObject = new Thread(() => ThreadFunction_OpenPort())
                {
                    Priority = ThreadPriority.Normal,
                    Name = "OpenPort Thread"
                };
                // IsBackground is left false, so the process cannot exit until this thread has
                // finished OpenPort, including its 500 ms wait.
                mOP_ThreadObject.Start();
            }

            public void Dispose()
            {
                // Only a request: the worker checks it after OpenPort returns.
                mOP_Dispose = true;
            }
            #endregion


            #region Thread functions
            /// <summary>
            /// This function is the thread function, which asynchronously sets COM port options.
            /// </summary>
            private void ThreadFunction_OpenPort()
            {
                // A ClosePort issued before this thread ran cancels the open.
                // OpenPortThreadFinished is not raised in that case.
                if (mOP_Parent.mPortClosing)
                {
                    return;
                }

                try
                {
                    // Opens even if Dispose was already requested; the next line then closes the
                    // port again.
                    mOP_Parent.OpenPort();
                    if (mOP_Dispose && mOP_Parent.mOpeningThread == this) mOP_Parent.ClosePort();	// Dispose during OpenPort() is done now (unless a newer opening thread has replaced this one: the port is then its own)
                }
                catch { }

                // Raise event after changes are complete...
                mOP_Parent.OpenPortThreadFinished?.Invoke(mOP_Parent, new EventArgs());
            }
            #endregion
        }
    }
}
