/*
 * Picks one platform-specific USB port implementation when constructed, based on the running OS
 * and, on Linux, the process architecture. It then forwards every property, method and the
 * open-finished event to that object. All port state, such as the open, opening and closing flags,
 * lives in the wrapped object; this class holds only the reference. Construction throws when
 * nothing matches, so any instance that exists has a wrapped port to call.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace quaviVan.Communication
{
    // Wraps the platform-specific USB COM port implementation and forwards all calls to it.
    internal class UsbComPort : Interfaces.IComPort
    {
        /// <summary>
        /// Assigned only in the constructor. Members use it without a null check because the
        /// constructor throws rather than leave it null.
        /// </summary>
        private Interfaces.IComPort mPlatformSpecificUsbComPort;

        public UsbComPort()
        {
            // Create device object based on the OS on which the code will run on.
            if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                mPlatformSpecificUsbComPort = new UsbComPort_Win();
            // These are separate ifs, not else-ifs, so if more than one check matched, the later
            // assignment would win.
            if(RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                mPlatformSpecificUsbComPort = new UsbComPort_Mac();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // The process architecture picks the build, not the machine's, so a 32-bit Arm
                // process on a 64-bit board gets the Armv7 port.
                if (RuntimeInformation.ProcessArchitecture == Architecture.Arm)
                    mPlatformSpecificUsbComPort = new UsbComPort_LinuxArmv7();
                if (RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
                    mPlatformSpecificUsbComPort = new UsbComPort_LinuxArmv8();
                if (RuntimeInformation.ProcessArchitecture == Architecture.X86)
                    mPlatformSpecificUsbComPort = new UsbComPort_LinuxX86();
                if (RuntimeInformation.ProcessArchitecture == Architecture.X64)
                    mPlatformSpecificUsbComPort = new UsbComPort_LinuxX64();
            }

            // If the COM port cannot be created, throw an exception.
            if (mPlatformSpecificUsbComPort == null)
            {
                // Any other OS, or a Linux architecture not listed, ends here with an exception
                // instead of producing an object that would fail on first use.
                throw new InvalidOperationException("Platform not recognized!");
            }

            // Setup the event to be shared with higher level implementations.
            mPlatformSpecificUsbComPort.OpenPortThreadFinished += PlatformSpecificUsbComPort_OpenPortThreadFinished;
        }

        /// <summary>
        /// Re-raises the event with this wrapper as the sender, so handlers that compare the sender
        /// with the port they hold see a match.
        /// </summary>
        private void PlatformSpecificUsbComPort_OpenPortThreadFinished(object sender, EventArgs e)
        {
            OpenPortThreadFinished?.Invoke(this, e);
        }

        public event EventHandler OpenPortThreadFinished;

        public bool IsOpen
        {
            get
            {
                return mPlatformSpecificUsbComPort.IsOpen;
            }
        }

        public bool IsOpening
        {
            get
            {
                return mPlatformSpecificUsbComPort.IsOpening;
            }
        }

        public bool IsClosing
        {
            get
            {
                return mPlatformSpecificUsbComPort.IsClosing;
            }
        }

        public bool DtrEnable
        {
            get
            {
                return mPlatformSpecificUsbComPort.DtrEnable;
            }
            set
            {
                mPlatformSpecificUsbComPort.DtrEnable = value;
            }
        }

        public bool RtsEnable
        {
            get
            {
                return mPlatformSpecificUsbComPort.RtsEnable;
            }
            set
            {
                mPlatformSpecificUsbComPort.RtsEnable = value;
            }
        }

        /// <summary>
        /// Write-only, as in the interface; whether the value is kept for a later open is up to the
        /// wrapped port.
        /// </summary>
        public int BaudRate
        {
            set
            {
                mPlatformSpecificUsbComPort.BaudRate = value;
            }
        }

        public int BytesAvailable
        {
            get
            {
                return mPlatformSpecificUsbComPort.BytesAvailable;
            }
        }

        public void ClosePort()
        {
            mPlatformSpecificUsbComPort.ClosePort();
        }

        public void OpenPort()
        {
            mPlatformSpecificUsbComPort.OpenPort();
        }

        /// <summary>
        /// Returns the wrapped task directly rather than awaiting it, so its completion and any
        /// fault pass through unchanged.
        /// </summary>
        public Task OpenPortAsync()
        {
            return mPlatformSpecificUsbComPort.OpenPortAsync();
        }

        public void OpenPortStart()
        {
            mPlatformSpecificUsbComPort.OpenPortStart();
        }

        public byte[] ReadBytes(int _byteCountToRead)
        {
            return mPlatformSpecificUsbComPort.ReadBytes(_byteCountToRead);
        }

        /// <summary>
        /// Delegates whole rather than calling ReadBytes(BytesAvailable) here, so the count and the
        /// read both happen in the wrapped port.
        /// </summary>
        public byte[] ReadBytesAvailable()
        {
            return mPlatformSpecificUsbComPort.ReadBytesAvailable();
        }

        public bool WriteBytes(byte[] _toWrite)
        {
            return mPlatformSpecificUsbComPort.WriteBytes(_toWrite);
        }
    }
}
